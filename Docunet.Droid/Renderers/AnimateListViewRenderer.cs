/*
 * Registers a renderer for every Xamarin.Forms ListView on Android. On the first element change it
 * builds a one-second fade-in AlphaAnimation and a one-second fade-out AlphaAnimation, and then
 * hands control to the base renderer.
 */
using System;

using Android.Content;
using Android.Views.Animations;
using Docunet.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ListView), typeof(AnimateListViewRenderer))]
namespace Docunet.Droid.Renderers
{
    [Obsolete("Syncfusion controls are used instead", false)]
    public class AnimateListViewRenderer : ListViewRenderer
    {
		bool _setup;
		AlphaAnimation alphaAnimation;
		AlphaAnimation alphaAnimationRemove;

		public AnimateListViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			// The _setup flag means the two animations are built only once per renderer, and later
			// element changes skip this block.
			if (!_setup)
			{
				this.alphaAnimation = new AlphaAnimation(0, 1)
				{
					Duration = 1000
				};

				this.alphaAnimationRemove = new AlphaAnimation(1, 0)
				{
					Duration = 1000
				};

				_setup = true;
			}
			base.OnElementChanged(e);

		}
    }
}

/*
 * A Grid with bindable BorderColor and BorderWidth properties that keeps its Padding at least as
 * large as BorderWidth on every side, recomputing whenever Padding or BorderWidth changes.
 */
using System;
using Xamarin.Forms;
namespace Docunet.Views.Custom {
	public class BorderGrid : Grid {
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create ("BorderColor", typeof (Color), typeof (BorderGrid), Color.Black, BindingMode.OneWay, null, null, null, null);
		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create ("BorderWidth", typeof (Thickness), typeof (BorderGrid), new Thickness (1), BindingMode.OneWay, null, null, null, null);

		public Color BorderColor {
			get { return (Color) GetValue (BorderColorProperty); }
			set { SetValue (BorderColorProperty, value); }
		}
		public Thickness BorderWidth {
			get { return (Thickness) GetValue (BorderWidthProperty); }
			set { SetValue (BorderWidthProperty, value); }
		}

		protected override void OnPropertyChanged (string propertyName = null) {
			base.OnPropertyChanged (propertyName);
			// Each side of Padding becomes the larger of itself and BorderWidth, so Padding
			// 0,5,0,5 with BorderWidth 2 gives 2,5,2,5; padding only grows here, so shrinking
			// BorderWidth later keeps the earlier larger padding.
			if ("Padding".Equals (propertyName) || "BorderWidth".Equals (propertyName)) {
				double left = Math.Max (Padding.Left, BorderWidth.Left);
				double right = Math.Max (Padding.Right, BorderWidth.Right);
				double top = Math.Max (Padding.Top, BorderWidth.Top);
				double bottom = Math.Max (Padding.Bottom, BorderWidth.Bottom);

				var computedPadding = new Thickness (left, top, right, bottom);
				// Setting Padding re-enters this handler, which then computes the same values, so
				// this check ends the recursion after one pass.
				if (!computedPadding.Equals (Padding)) {
					Padding = computedPadding;
				}
			}
		}
	}
}

/*
 * Gives the platform control of a Xamarin.Forms element a red, rounded rectangle background when
 * the effect attaches, and disposes that drawable when it detaches.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Docunet.Views;
using Docunet.Views.Effect;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Docunet.Droid.Effects
{
    public class RoundedLabelEffect : PlatformEffect
    {
        GradientDrawable _gradientBackground;

        protected override void OnAttached()
        {
            _gradientBackground = new GradientDrawable();
            _gradientBackground.SetShape(ShapeType.Rectangle);
            _gradientBackground.SetColor(Color.Red.ToAndroid());
            // Stroke width and padding are raw pixels, while the corner radius goes through
            // DpToPixels.
            _gradientBackground.SetStroke(4, Color.Red.ToAndroid());
            float radius = DpToPixels(global::Android.App.Application.Context, Convert.ToSingle(10));
            _gradientBackground.SetCornerRadius(radius);
            Control.SetPadding(5, 5, 5, 5);
            Control.SetBackground(_gradientBackground);
        }

        protected override void OnDetached()
        {
            _gradientBackground.Dispose();
        }

        /// <summary>
        /// ApplyDimension with Dip multiplies by the screen density, so at density 2.0, 10 dp
        /// becomes 20 pixels.
        /// </summary>
        public static float DpToPixels(Context context, float valueInDp)
        {
            var metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}

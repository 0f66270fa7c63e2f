/*
 * Holds the Android objects a badge draws with: the context, the target view, a shape background,
 * a position and fade-in and fade-out animations. Other code sets them through public fields.
 * Dispose releases the animations, the shape and the target, then nulls those references and the
 * context so the badge keeps none of them alive.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Docunet.Droid.UI;
using Docunet.Views.Badge;
using Button = Android.Widget.Button;

namespace Docunet.Droid.Badge
{
    public class ManagedBadgeView : IDisposable
    {
        public Android.Views.Animations.Animation FadeInAnimation;

        public Android.Views.Animations.Animation FadeOutAnimation;

        public Context Context;

        public ShapeDrawable BackgroundShape;

        public BadgePosition Position;

        private View _target;

        public View Target
        {
            get { return _target; }
            set { _target = value; }
        }

        /// <summary>
        /// Parsed once per instance when the field initializer runs, before the constructor body.
        /// </summary>
        public Color DefaultBadgeColor = Color.ParseColor("#CCFF0000");
        #region IDisposable Support

        private bool disposedValue = false;

        public ManagedBadgeView(Context context)
        {
            this.Context = context;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns second and later calls into no-ops, so the Java peers are not
            // disposed twice.
            if (!disposedValue)
            {
                if (disposing)
                {
                    FadeOutAnimation.Dispose();
                    FadeInAnimation.Dispose();
                    BackgroundShape.Dispose();
                    Target.Dispose();
                    Context = null;
                    Target = null;
                    FadeInAnimation = null;
                    FadeOutAnimation = null;
                    BackgroundShape = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}

/*
 * Wraps one view in a padded, transparent frame whose border shows validation: invalidate turns it
 * red and validate restores the colour given at construction. A wrapped view that implements
 * IFramedField receives a reference back to this frame. Disposing the frame disposes the view when
 * it is disposable.
 */
using System;
using Dordetro.Core.Views.Generic.Extras;
using Xamarin.Forms;

namespace Dordetro.Core.Views.Generic
{
    public class DordetroFrame : Frame, IDisposable
    {
        private readonly Color defaultColor;

        public View Field { get; set; }

        public DordetroFrame(View field, Color color)
        {
            BackgroundColor = Color.Transparent;
            BorderColor = color;
            defaultColor = color;

            Field = field;
            Content = field;
            BorderColor = color;
            Margin = 5.0;
            Padding = new Thickness(5.0, 5.0, 5.0, 5.0);
            // Runs last because it reads Field, which must already be assigned.
            handleField();
        }

        private void handleField()
        {
            if (Field is IFramedField)
            {
                ((IFramedField)Field).setFrame(this);
            }
        }

        public void invalidate()
        {
            this.BorderColor = Color.Red;
        }

        public void validate()
        {
            this.BorderColor = defaultColor;
        }

        public void Dispose() {
            if (Field is IDisposable)
            {
                ((IDisposable)Field).Dispose();
            }
        }
    }
}

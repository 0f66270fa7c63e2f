/*
 * Draws a plain rectangular outline around whatever area it is given. A stroke-only paint is set
 * up once from the colour and width, and each draw traces the most recently recorded bounds.
 */
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Docunet.Droid.Renderers
{
    public class Border : Drawable
    {
        public Paint paint;
        public Rect bounds_rect;

        public Border(Color colour, int width)
        {
            this.paint          = new Paint();
            this.paint.Color    = colour;
            this.paint.StrokeWidth = width;
            this.paint.SetStyle(Paint.Style.Stroke);
        }

        public override int Opacity => 0;

        protected override void OnBoundsChange(Rect bounds)
        {
            base.OnBoundsChange(bounds);

            // Draw reads this stored rectangle, so the outline follows the bounds each time they
            // change.
            this.bounds_rect = bounds;
        }

        public override void Draw(Canvas canvas)
        {
            canvas.DrawRect(this.bounds_rect, this.paint);
        }

        public override void SetAlpha(int alpha) { }

        public override void SetColorFilter(ColorFilter colorFilter) { }
    }
}

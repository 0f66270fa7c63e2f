/*
 * Animation and lookup helpers for Xamarin.Forms views: colour and margin tweens built on Animate,
 * position sums, a colour complement, and searches of a view's parent chain and Behaviors.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Dordetro.Core.Extensions
{
    public static class ViewExtensions
    {
        public static async Task<bool> ShiftColorToAsync(this VisualElement view, Color sourceColor, Color targetColor, Action<Color> setter, uint length = 250u, Easing easing = null)
        {
            bool waiting = true;
            // Progress x runs from 0 to 1 and each channel is interpolated linearly, e.g. red
            // going from 0 to 1 is 0.5 at x 0.5.
            view.Animate("ShiftColorTo", x =>
            {
                double r = sourceColor.R + x * (targetColor.R - sourceColor.R);
                double g = sourceColor.G + x * (targetColor.G - sourceColor.G);
                double b = sourceColor.B + x * (targetColor.B - sourceColor.B);
                double a = sourceColor.A + x * (targetColor.A - sourceColor.A);
                setter(Color.FromRgba(r, g, b, a));
            }, 16, length, easing, (d, b) => waiting = false);

            // Polls every 25 ms until the finished callback clears waiting, so the task completes
            // shortly after the animation ends and always yields true.
            while (waiting)
            {
                await Task.Delay(25);
            }

            return true;
        }

        /// <summary>
        /// Layout position plus translation, relative to the parent only.
        /// </summary>
        public static double TotalXPosition(this View view) => view.X + view.TranslationX;

        public static double TotalYPosition(this View view) => view.Y + view.TranslationY;

        /// <summary>
        /// The transform interpolates from the current margin to the target margin by progress.
        /// </summary>
        public static Task<bool> MarginTo(this VisualElement self, double left, double top, double right, double bottom, Action<Thickness> callback, uint length = 250, Easing easing = null)
        {
            var view = self as View;
            // Elements that are not a View have no Margin, so they start from a zero Thickness.
            var start = view != null ? view.Margin : new Thickness();
            // At t 0.25, a left margin going from 0 to 20 is 5.
            Func<double, Thickness> transform = t => new Thickness(
                start.Left + t * (left - start.Left),
                start.Top + t * (top - start.Top),
                start.Right + t * (right - start.Right),
                start.Bottom + t * (bottom - start.Bottom));
            return MarginAnimation(self, "MarginTo", transform, callback, length, easing);
        }

        public static Task<bool> MarginAnimation(VisualElement element, string name, Func<double, Thickness> transform, Action<Thickness> callback, uint length, Easing easing)
        {
            // A null easing means linear progress.
            easing = easing ?? Easing.Linear;

            var taskCompletionSource = new TaskCompletionSource<bool>();
            // The bool that Animate passes to its finished callback becomes the task's result.
            element.Animate(name, transform, callback, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }

        public static Color Complement(this Color color)
        {
            // Inverts RGB and keeps alpha: (0.2, 0.5, 1) becomes (0.8, 0.5, 0).
            return Color.FromRgba(1 - color.R, 1 - color.G, 1 - color.B, color.A);
        }

        public static Element Grandparent(this View view)
        {
            // Null when the view has no parent, or its parent has none.
            if (view.Parent == null || view.Parent.Parent == null)
            {
                return null;
            }

            return view.Parent.Parent;
        }

        public static bool HasBehaviour(this View view, Type behaviourType)
        {
            foreach (var behaviour in view.Behaviors)
            {
                // Exact type match only: a subclass of behaviourType does not count.
                if (behaviour.GetType().Equals(behaviourType))
                {
                    return true;
                }
            }

            return false;
        }

        public static Behavior<View> GetBehaviour<T>(this View view)
        {
            foreach (var behaviour in view.Behaviors)
            {
                if (behaviour.GetType().Equals(typeof(T)))
                {
                    // Also null when the match is not a Behavior<View>, e.g. a Behavior<Entry>,
                    // because the as cast fails for other generic arguments.
                    return behaviour as Behavior<View>;
                }
            }

            return null;
        }
    }
}

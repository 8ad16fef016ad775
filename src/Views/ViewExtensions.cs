/*
 * Adds a color tween to any VisualElement. ColorTo builds a function that interpolates each RGBA
 * channel linearly between two colors, and ColorAnimation runs it under the fixed name "ColorTo",
 * passing each frame's color to the caller's callback. The returned task completes with the
 * animation's cancelled flag, and CancelAnimation aborts by that same name.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalroMex.Views
{
    public static class ViewExtensions
    {
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            // Example: at t = 0.5, a red channel going from 0 to 1 gives 0.5.
            Func<double, Color> transform = (t) =>
            Color.FromRgba(fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));
            return ColorAnimation(self, "ColorTo", transform, callback, length, easing);
        }

        public static void CancelAnimation(this VisualElement self)
        {
            self.AbortAnimation("ColorTo");
        }

        static Task<bool> ColorAnimation(VisualElement element, string name, Func<double, Color> transform, Action<Color> callback, uint length, Easing easing)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // Uses a 16 ms frame rate; the finish callback's second argument is the cancelled flag
            // that completes the task.
            element.Animate<Color>(name, transform, callback, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }
    }
}

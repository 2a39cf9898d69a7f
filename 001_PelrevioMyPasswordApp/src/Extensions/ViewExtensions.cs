using Xamarin.Forms;
using System;
using System.Threading.Tasks;

namespace Pelrevio.MyPasswordApp.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Animates an element's color with a given delay
        /// </summary>
        /// <param name="self">Element</param>
        /// <param name="fromColor">Start Color</param>
        /// <param name="toColor">End Color</param>
        /// <param name="callback">Callback function containing new color</param>
        /// <param name="length">Animation duration</param>
        /// <param name="easing">Easing function</param>
        /// <returns>Task</returns>
        public static Task<bool> ColorTo(
                            this VisualElement self,
                            Color fromColor,
                            Color toColor,
                            Action<Color> callback,
                            uint length = 250,
                            Easing easing = null)
        {
            // Each channel is blended linearly; t = 0.5 from black to white gives grey 0.5 in
            // every channel.
            var transform = new Func<double, Color>((double t) =>
                Color.FromRgba(
                    fromColor.R + t * (toColor.R - fromColor.R),
                    fromColor.G + t * (toColor.G - fromColor.G),
                    fromColor.B + t * (toColor.B - fromColor.B),
                    fromColor.A + t * (toColor.A - fromColor.A)));
            // Every call uses the same animation name, so CancelAnimation stops whatever ColorTo
            // animation is running on the element.
            return ColorAnimation(self, "ColorTo", transform, callback, length, easing);
        }

        /// <summary>
        /// Cancels the "ColorTo" animation on an element
        /// </summary>
        /// <param name="self">Element</param>
        public static void CancelAnimation(this VisualElement self)
        {
            self.AbortAnimation("ColorTo");
        }

        /// <summary>
        /// Private method to set a color animation on an element
        /// </summary>
        /// <param name="element">Element</param>
        /// <param name="name">Animation name</param>
        /// <param name="transform">Color Function</param>
        /// <param name="callback">Callback function with new color</param>
        /// <param name="length">Duration of animation</param>
        /// <param name="easing">Easing function</param>
        /// <returns>Task</returns>
        private static Task<bool> ColorAnimation(VisualElement element, string name, Func<double, Color> transform, Action<Color> callback, uint length, Easing easing)
        {
            // With no easing given, the colour changes at a constant rate.
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // 16 ms per frame is about 60 updates per second. The task's result is the cancelled
            // flag passed to the finished handler, so awaiting code can tell an aborted run apart.
            element.Animate<Color>(name, transform, callback, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }
    }
}

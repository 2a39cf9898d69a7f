// Stand-in for the ProgressRing.Forms.Plugin library (not served by any registry), written from the
// app's callers: a ring-shaped progress bar whose AnimatedProgress animates Progress over
// AnimationLength milliseconds.
using Xamarin.Forms;

namespace ProgressRingControl.Forms.Plugin
{
    public class ProgressRing : ProgressBar
    {
        public static readonly BindableProperty RingBaseColorProperty =
            BindableProperty.Create(nameof(RingBaseColor), typeof(Color), typeof(ProgressRing), Color.Gray);

        public static readonly BindableProperty RingProgressColorProperty =
            BindableProperty.Create(nameof(RingProgressColor), typeof(Color), typeof(ProgressRing), Color.Black);

        public static readonly BindableProperty RingThicknessProperty =
            BindableProperty.Create(nameof(RingThickness), typeof(double), typeof(ProgressRing), 5.0);

        public static readonly BindableProperty AnimationLengthProperty =
            BindableProperty.Create(nameof(AnimationLength), typeof(uint), typeof(ProgressRing), 800u);

        public static readonly BindableProperty AnimatedProgressProperty =
            BindableProperty.Create(nameof(AnimatedProgress), typeof(double), typeof(ProgressRing), 0.0,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ring = (ProgressRing)bindable;
                    ring.AbortAnimation("Progress");
                    ring.ProgressTo((double)newValue, ring.AnimationLength, Easing.Linear);
                });

        public Color RingBaseColor
        {
            get => (Color)GetValue(RingBaseColorProperty);
            set => SetValue(RingBaseColorProperty, value);
        }

        public Color RingProgressColor
        {
            get => (Color)GetValue(RingProgressColorProperty);
            set => SetValue(RingProgressColorProperty, value);
        }

        public double RingThickness
        {
            get => (double)GetValue(RingThicknessProperty);
            set => SetValue(RingThicknessProperty, value);
        }

        public uint AnimationLength
        {
            get => (uint)GetValue(AnimationLengthProperty);
            set => SetValue(AnimationLengthProperty, value);
        }

        public double AnimatedProgress
        {
            get => (double)GetValue(AnimatedProgressProperty);
            set => SetValue(AnimatedProgressProperty, value);
        }
    }
}

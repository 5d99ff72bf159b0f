/*
 * Animates a Brush property by mixing each ARGB channel of two solid colour brushes in proportion
 * to the clock's progress; WPF asks GetCurrentValue for the value on every tick and uses
 * CreateInstanceCore when it copies the animation.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Inventory
{
    /// <summary>
    /// Blends one solid colour brush into another; it gives From at the start and To itself at the
    /// end.
    /// </summary>
    public class BrushAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(Brush), typeof(BrushAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(Brush), typeof(BrushAnimation));

        public Brush From
        {
            get => (Brush)GetValue(FromProperty);
            set => SetValue(FromProperty, value);
        }

        public Brush To
        {
            get => (Brush)GetValue(ToProperty);
            set => SetValue(ToProperty, value);
        }

        public override Type TargetPropertyType => typeof(Brush);

        /// <summary>
        /// Freezable calls this to get the blank instance it copies into when the animation is
        /// cloned.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BrushAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            var progress = animationClock.CurrentProgress.Value;
            if (progress <= 0) return From;
            if (progress >= 1) return To;

            // Between the ends both brushes must be SolidColorBrush, or the cast throws
            // InvalidCastException; every call in this range builds a new brush.
            var from = ((SolidColorBrush)From).Color;
            var to = ((SolidColorBrush)To).Color;
            // The cast truncates: from 0 to 255 at progress 0.5 gives 127.5, so 127; for progress
            // strictly between 0 and 1 the result lies between a and b, so it fits a byte.
            byte Mix(byte a, byte b) => (byte)(a + (b - a) * progress);
            return new SolidColorBrush(Color.FromArgb(Mix(from.A, to.A), Mix(from.R, to.R), Mix(from.G, to.G), Mix(from.B, to.B)));
        }
    }
}

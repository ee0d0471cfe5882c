/*
 * Animates a GridLength, such as a grid row or column size, from From to To. WPF calls
 * GetCurrentValue on each tick with the clock's progress from 0 to 1 and applies the result. The
 * default origin and destination values it passes are ignored.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace KaraokeShell
{
    public class GridLengthAnimation : AnimationTimeline
    {
        public GridLengthAnimation()
        {
        }

        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));

        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public override Type TargetPropertyType
        {
            get
            {
                return typeof(GridLength);
            }
        }

        /// <summary>
        /// Freezable cloning of this timeline needs a fresh instance of the same type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            double fromVal = From.Value;
            double toVal = To.Value;

            // Both branches give linear interpolation from From to To; for example, From 200 and
            // To 50 at progress 0.4 give 0.6*150+50 = 140. The unit comes from To alone, star if
            // To is star and pixel otherwise, so From's unit is ignored.
            if (fromVal > toVal)
            {
                double val = ((1 - animationClock.CurrentProgress.Value) * (fromVal - toVal)) + toVal;
                return new GridLength(val, (To.IsStar ? GridUnitType.Star : GridUnitType.Pixel));
            }
            else
            {
                return new GridLength((animationClock.CurrentProgress.Value * (toVal - fromVal)) + fromVal, (To.IsStar ? GridUnitType.Star : GridUnitType.Pixel));
            }
        }
    }
}

/*
 * Builds TimelineSegment values for a progress timeline, where each segment has two colour sectors
 * and an icon. Start segments leave the first sector transparent, end segments leave the second
 * sector transparent, and middle segments fill both sectors, using the done colour for completed
 * parts and the pending colour otherwise. Icons are looked up in the application's resources each
 * time a method is called, so the keys TimelinePendingOperation and TimelineDoneOperation must
 * exist by then.
 */
using JalveNix.Tecnicos.Models;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Helpers
{
    public static class TimelineSegmentBuilder
    {
        /// <summary>
        /// Colours are parsed once when the class loads, and every segment built afterwards shares
        /// them.
        /// </summary>
        private static Color DoneColor = Color.FromHex("6EAF51");
        private static Color PendingColor = Color.FromHex("FFFFFF");
        private static Color EmptyColor = Color.Transparent;

        /// <summary>
        /// A first step that is not done yet: no line before it and a pending line after it.
        /// </summary>
        public static TimelineSegment PendingStartSegment()
        {
            return new TimelineSegment
            {
                FirstSectorColor = EmptyColor,
                SecondSectorColor = PendingColor,
                SegmentIcon = Application.Current.Resources["TimelinePendingOperation"]
            };
        }

        public static TimelineSegment DoneStartSegment()
        {
            return new TimelineSegment
            {
                FirstSectorColor = EmptyColor,
                SecondSectorColor = DoneColor,
                SegmentIcon = Application.Current.Resources["TimelineDoneOperation"]
            };
        }

        /// <summary>
        /// Both sides are pending, which suits a step that comes after another pending step.
        /// </summary>
        public static TimelineSegment EmptyMiddleSegment()
        {
            return new TimelineSegment
            {
                FirstSectorColor = PendingColor,
                SecondSectorColor = PendingColor,
                SegmentIcon = Application.Current.Resources["TimelinePendingOperation"]
            };
        }

        /// <summary>
        /// Done on the side before and pending on the side after, for the first step still pending
        /// after completed ones.
        /// </summary>
        public static TimelineSegment PendingMiddleSegment()
        {
            return new TimelineSegment
            {
                FirstSectorColor = DoneColor,
                SecondSectorColor = PendingColor,
                SegmentIcon = Application.Current.Resources["TimelinePendingOperation"]
            };
        }

        public static TimelineSegment DoneMiddleSegment()
        {
            return new TimelineSegment
            {
                FirstSectorColor = DoneColor,
                SecondSectorColor = DoneColor,
                SegmentIcon = Application.Current.Resources["TimelineDoneOperation"]
            };
        }

        /// <summary>
        /// The last step when the step before it is still pending.
        /// </summary>
        public static TimelineSegment EmptyEndSegment()
        {
            return new TimelineSegment
            {
                FirstSectorColor = PendingColor,
                SecondSectorColor = EmptyColor,
                SegmentIcon = Application.Current.Resources["TimelinePendingOperation"]
            };
        }

        /// <summary>
        /// Same colours as DoneEndSegment; only the icon shows that the last step is still pending.
        /// </summary>
        public static TimelineSegment PendingEndSegment()
        {
            return new TimelineSegment
            {
                FirstSectorColor = DoneColor,
                SecondSectorColor = EmptyColor,
                SegmentIcon = Application.Current.Resources["TimelinePendingOperation"]
            };
        }

        public static TimelineSegment DoneEndSegment()
        {
            return new TimelineSegment
            {
                FirstSectorColor = DoneColor,
                SecondSectorColor = EmptyColor,
                SegmentIcon = Application.Current.Resources["TimelineDoneOperation"]
            };
        }
    }
}

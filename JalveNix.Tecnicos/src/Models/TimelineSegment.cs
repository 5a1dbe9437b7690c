/*
 * Holds the two sector colors and the icon drawn for one timeline segment.
 */
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Models
{
    public class TimelineSegment
    {
        public Color FirstSectorColor { get; set; }
        public Color SecondSectorColor { get; set; }
        public object SegmentIcon { get; set; }

        public TimelineSegment()
        {
        }
    }
}

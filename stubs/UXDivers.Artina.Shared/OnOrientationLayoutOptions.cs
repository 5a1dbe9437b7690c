// Stands in for UXDivers.Artina.Shared.OnOrientationLayoutOptions of the Grial UI kit.
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    /// <summary>
    /// Layout options that differ by idiom and orientation. Assigned to a LayoutOptions property,
    /// it becomes the options for the device as it is at that moment.
    /// </summary>
    public class OnOrientationLayoutOptions
    {
        public LayoutOptions PortraitPhone { get; set; }

        public LayoutOptions LandscapePhone { get; set; }

        public LayoutOptions PortraitTablet { get; set; }

        public LayoutOptions LandscapeTablet { get; set; }

        public static implicit operator LayoutOptions(OnOrientationLayoutOptions options)
        {
            return DeviceOrientationHelper.Choose(options.PortraitPhone, options.LandscapePhone, options.PortraitTablet, options.LandscapeTablet);
        }
    }
}

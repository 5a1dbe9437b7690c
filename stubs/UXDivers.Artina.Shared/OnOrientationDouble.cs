// Stands in for UXDivers.Artina.Shared.OnOrientationDouble of the Grial UI kit.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Artina.Shared
{
    /// <summary>
    /// A markup extension giving a double that differs by idiom and orientation; a value left
    /// unset is -1 (no size request).
    /// </summary>
    public class OnOrientationDouble : IMarkupExtension<double>
    {
        public double PortraitPhone { get; set; } = -1;

        public double LandscapePhone { get; set; } = -1;

        public double PortraitTablet { get; set; } = -1;

        public double LandscapeTablet { get; set; } = -1;

        public double ProvideValue(IServiceProvider serviceProvider)
        {
            return DeviceOrientationHelper.Choose(PortraitPhone, LandscapePhone, PortraitTablet, LandscapeTablet);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}

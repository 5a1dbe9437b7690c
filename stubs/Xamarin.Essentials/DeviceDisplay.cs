// Stands in for Xamarin.Essentials.DeviceDisplay and DisplayInfo. On the Android build the main
// display is the screen the device stand-in gives Xamarin.Forms (Device.Info, set by Forms.Init);
// the portable build, off the device, has no screen: no pixels and no density.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
#if NET
                var screen = Xamarin.Forms.Device.Info;
                return new DisplayInfo(screen.PixelScreenSize.Width, screen.ScalingFactor);
#else
                return new DisplayInfo(0, 0);
#endif
            }
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double density)
        {
            Width = width;
            Density = density;
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public double Width { get; }

        public double Density { get; }
    }
}

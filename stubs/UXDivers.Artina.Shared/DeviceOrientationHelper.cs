// Part of the stand-in for the Grial UI kit: how the OnOrientation values tell the device apart.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace UXDivers.Artina.Shared
{
    internal static class DeviceOrientationHelper
    {
        /// <summary>
        /// Picks the value for the device's idiom (tablet or else phone) and its current orientation.
        /// </summary>
        internal static T Choose<T>(T portraitPhone, T landscapePhone, T portraitTablet, T landscapeTablet)
        {
            bool landscape = Device.Info.CurrentOrientation.IsLandscape();
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                return landscape ? landscapeTablet : portraitTablet;
            }

            return landscape ? landscapePhone : portraitPhone;
        }
    }
}

/*
 * Picks a button width from the main display: 165 when it is at least 1080 pixels wide with
 * density above 2, otherwise 145, also when reading the display throws.
 */
using Rg.Plugins.Popup;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalveNix.Tecnicos.Helpers
{
    public static class DeviceHelper
    {
        public static int WidthButtonAbsolute()
        {
            try
            {
                var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                var width = displayInfo.Width;
                var density = displayInfo.Density;

                if (width >= 1080 && density > 2)
                    return 165;

                return 145;
            }
            catch (Exception)
            {
                return 145;
            }
        }
    }
}

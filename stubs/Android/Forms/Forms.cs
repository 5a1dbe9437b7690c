// Stands in for the Android device/platform: Xamarin.Forms.Forms (Xamarin.Forms.Platform.Android's Init), which makes the
// real Xamarin.Forms core run on this device with no screen.
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(activity);
            if (IsInitialized)
            {
                return;
            }
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.SetFlags(new string[0]);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            PopupManager.Subscribe();
            IsInitialized = true;
        }
    }
}

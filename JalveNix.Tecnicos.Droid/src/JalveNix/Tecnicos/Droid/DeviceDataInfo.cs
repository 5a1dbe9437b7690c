using JalveNix.Tecnicos.Droid;
using JalveNix.Tecnicos.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(DeviceDataInfo))]
namespace JalveNix.Tecnicos.Droid
{
    /// <summary>
    /// The device data the location report sends (UserServices.DataInfo): the device's ANDROID_ID,
    /// and the folder under Pictures where LocalFilePathHelper keeps the app's pictures.
    /// </summary>
    public class DeviceDataInfo : IDeviceDataInfo
    {
        public string DeviceId()
        {
            return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }

        public string GetPictureFolder()
        {
            return System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryPictures, "AppTecnicos");
        }
    }
}

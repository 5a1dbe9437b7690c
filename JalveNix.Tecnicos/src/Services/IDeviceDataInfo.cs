/*
 * Supplies a device identifier and the folder path for pictures.
 */
using JalveNix.FXCore.Helper;

namespace JalveNix.Tecnicos.Services
{
    public interface IDeviceDataInfo
    {
        string DeviceId();
        string GetPictureFolder();
    }
}

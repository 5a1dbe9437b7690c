/*
 * Request and response shapes for login, password and user-info calls. PostDatatUserInfo is built
 * from a User, a location and a device id. It gathers device details when constructed and the app
 * version when read.
 */
using System;

namespace JalveNix.Tecnicos.Models
{
    public class ResultLogin
    {
        public bool Error { get; set; }
        public string Message { get; set; }
        public User User { get; set; }
    }

    public class ResultLoginPassword
    {
        public bool error { get; set; }
        public string message { get; set; }
    }

    public class PostDatatLoginPassword
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class PostDatatChangePassword
    {
        public string Email { get; set; }
        public string OldPassword { get; set; }
        public string Password { get; set; }
    }

    public class PostDatatUserInfo
    {
        public PostDatatUserInfo() { }
        public PostDatatUserInfo(User user, double? lat, double? lng, string deviceId)
        {
            // Token and id are copied from the passed User at construction; later changes to that
            // User are not reflected.
            Token = user.UserToken;
            UserId = user.Id;
            Device = new DeviceInfoData(deviceId);
            Location = new LocationInfoData(lat, lng);
        }

        public string Token { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Read-only: returns Endpoints.APP_VERSION each time it is read, so it cannot be set from
        /// outside.
        /// </summary>
        public string VersionApp { get => Services.API.Endpoints.APP_VERSION; }
        public DeviceInfoData Device { get; set; }
        public LocationInfoData Location { get; set; }
    }

    public class DeviceInfoData
    {
        /// <summary>
        /// Only the id comes from the caller; model, manufacturer, OS version, name and platform
        /// are read from Xamarin.Essentials DeviceInfo of the running device.
        /// </summary>
        public DeviceInfoData(string deviceId)
        {
            Id = deviceId;
            Model = Xamarin.Essentials.DeviceInfo.Model;
            Manufacturer = Xamarin.Essentials.DeviceInfo.Manufacturer;
            Version = Xamarin.Essentials.DeviceInfo.VersionString;
            Name = Xamarin.Essentials.DeviceInfo.Name;
            Platform = Xamarin.Essentials.DeviceInfo.Platform.ToString();
        }
        public string Id { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
    }

    public class LocationInfoData
    {
        public LocationInfoData() { }
        /// <summary>
        /// Either coordinate may be null and is stored as given.
        /// </summary>
        public LocationInfoData(double? lat, double? lng)
        {
            Latitude = lat;
            Longitude = lng;
        }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}

/*
 * Account calls for the technician: login, password reset and change, a player ID post, and a
 * location and device report. Each method builds a request, posts it under ServiceURL and turns
 * the outcome into a string for the UI. Failures inside each try block are caught and returned as
 * Endpoints.ERROR_MESSAGE_DEFAULT. ChangePassword and DataInfo read the last user stored in
 * App.MainDatabase, which Sign inserts on a successful login.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services.API;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Services
{
    public class UserServices : ServiceBase
    {
        /// <summary>
        /// Returns an empty string on success and an error text otherwise, so callers test for
        /// emptiness rather than catching exceptions.
        /// </summary>
        public async Task<string> Sign(Login login)
        {
            var api = new RestHelperCore(ServiceURL);
            var data = new PostDatatLoginPassword()
            {
                Email = login.Email,
                Password = login.Senha
            };

            try
            {
                var response = await api.PostForm<ResultLogin,
                                    PostDatatLoginPassword>(Endpoints.LOGIN_TECHNICAL, data);

                // A response with no User but a non-empty Message counts as a rejected login, and
                // that Message is returned.
                if (response == null || (response.User == null && !string.IsNullOrEmpty(response.Message)))
                {
                    return response.Message ?? Endpoints.ERROR_MESSAGE_DEFAULT;
                }

                // The user row is inserted before the SucessoLogin message is sent, so anything
                // reacting to that message can already read the new credentials.
                await App.MainDatabase.ConnectionAsync.InsertAsync(response.User);
                MessagingCenter.Send<User>(response.User, "SucessoLogin");
                return string.Empty;
            }
            catch (Exception)
            {
                return Endpoints.ERROR_MESSAGE_DEFAULT;
            }
        }
        public async Task<string> UpdatePlayerId(User login)
        {
            using (HttpClient cliente = new HttpClient())
            {
                string playerId = "";

                // Sent as form-encoded fields named userToken and playerId.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("userToken", login.UserToken),
                    new KeyValuePair<string, string>("playerId",playerId)
                });

                cliente.BaseAddress = new Uri(ServiceURL);

                try
                {
                    // An error status throws as well, so it produces the error text.
                    var response = await cliente.PostAsync("/SavePlayerId", content);
                    response.EnsureSuccessStatusCode();
                }
                catch(Exception)
                {
                    return Endpoints.ERROR_MESSAGE_DEFAULT;
                }
                // An empty string signals success, as in Sign.
                return "";
            }
        }

        public async Task<string> Forgot(string login)
        {
            var api = new RestHelperCore(ServiceURL);

            try
            {
                var data = new PostDatatLoginPassword()
                {
                    Email = login
                };
                var response = await api.PostForm<ResultLoginPassword,
                    PostDatatLoginPassword>(Endpoints.FORGOT_PASSWORD, data);

                // The server's message is returned as is, success or not; only a null response or
                // null message falls back to the default.
                return response?.message ?? Endpoints.ERROR_MESSAGE_DEFAULT;
            }
            catch (Exception)
            {
                return Endpoints.ERROR_MESSAGE_DEFAULT;
            }
        }

        public async Task<string> ChangePassword(string currentPassword, string newPassword)
        {
            // Credentials are read outside the try block, and the stored Email identifies the
            // account whose password changes.
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            var api = new RestHelperCore(ServiceURL);

            try
            {
                var data = new PostDatatChangePassword()
                {
                    Email = user.Email,
                    OldPassword = currentPassword,
                    Password = newPassword
                };
                var response = await api.PostForm<ResultLoginPassword,
                    PostDatatChangePassword>(Endpoints.UPDATE_PASSWORD, data);

                return response?.message ?? Endpoints.ERROR_MESSAGE_DEFAULT;
            }
            catch (Exception)
            {
                return Endpoints.ERROR_MESSAGE_DEFAULT;
            }
        }

        public async Task<string> DataInfo()
        {
            var geoSvc = new GeoLocalizationService();
            var api = new RestHelperCore(ServiceURL);
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            try
            {
                // GetLastLocation returns a latitude and longitude pair, which goes into the post
                // with the device ID from the platform IDeviceDataInfo service.
                var (lat, lng) = await geoSvc.GetLastLocation();
                var deviceDataSvc = DependencyService.Get<IDeviceDataInfo>();
                var data = new PostDatatUserInfo(user, lat, lng, deviceDataSvc.DeviceId());

                var response = await api.PostForm<ResultLoginPassword, PostDatatUserInfo>
                                            (Endpoints.USER_INFORMATION, data);

                // LocationJob ignores this string, so failures here go unreported when the call
                // runs in the background.
                return response?.message ?? Endpoints.ERROR_MESSAGE_DEFAULT;
            }
            catch (Exception)
            {
                return Endpoints.ERROR_MESSAGE_DEFAULT;
            }
        }
    }
    public class LoginException : Exception
    {
        public LoginException(string message) : base(message)
        {

        }
    }
}

/*
 * Checks Xamarin.Essentials runtime permissions and requests those not yet granted. When storage
 * or camera is refused, it shows an alert on the first page of the navigation stack.
 */
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;

namespace JalveNix.Tecnicos.Services
{
    public class PermissionService
    {
        /// <summary>
        /// Requests the permission only when its current status is not Granted. Otherwise it
        /// returns the checked status unchanged.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission)
            where T : Permissions.BasePermission
        {
            var result = await permission.CheckStatusAsync();

            if (result != PermissionStatus.Granted)
            {
                result = await permission.RequestAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns true only when storage write is granted. On refusal it shows an alert before
        /// returning.
        /// </summary>
        public async Task<bool> CheckAndRequestPermissionStorage()
        {
            var status = await CheckAndRequestPermissionAsync(new Permissions.StorageWrite());

            if (status != PermissionStatus.Granted)
            {   
                await App.NavigationService.NavigationStack[0].DisplayAlert("Permissão Negada!", "Não foi possível habilitar as permissões necessárias.\n Por favor, habilite as permissões manualmente nos ajustes do aplicativo.", "OK");                
            }

            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Requests storage, camera and location in that order. Refusing storage or camera only
        /// shows an alert, and the returned result depends on location alone.
        /// </summary>
        public async Task<bool> CheckAndRequestPermissions()
        {
            var status = await CheckAndRequestPermissionAsync(new Permissions.StorageWrite());

            if (status != PermissionStatus.Granted)
            {   
                await App.NavigationService.NavigationStack[0].DisplayAlert("Permissão Negada!", "Não foi possível habilitar as permissões necessárias.\n Por favor, habilite as permissões manualmente nos ajustes do aplicativo.", "OK");                
            }
            //Permissão de camera
            var statusCam = await CheckAndRequestPermissionAsync(new Permissions.Camera());

            if (statusCam != PermissionStatus.Granted)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Permissão Negada!", "Não foi possível habilitar as permissões necessárias.\n Por favor, habilite as permissões manualmente nos ajustes do aplicativo.", "OK");
                
            }

            var statusLocation = await CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse());

            return statusLocation == PermissionStatus.Granted;
        }
    }
}

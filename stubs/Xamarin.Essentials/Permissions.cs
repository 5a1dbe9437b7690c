// Stands in for Xamarin.Essentials.Permissions and PermissionStatus. The device grants every
// permission asked of it and keeps the grants for as long as it runs. On the Android build a request
// goes the Android way: the result comes back through the activity's OnRequestPermissionsResult,
// which hands it to Platform.OnRequestPermissionsResult.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied = 1,
        Granted = 3
    }

    public static class Permissions
    {
        static readonly HashSet<string> granted = new HashSet<string>();
#if NET
        static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> requests = new Dictionary<int, TaskCompletionSource<PermissionStatus>>();
        static int lastRequestCode;
#endif

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        static PermissionStatus StatusOf(string[] androidPermissions)
        {
            lock (granted)
            {
                return androidPermissions.All(granted.Contains) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }

        static void Record(string permission, bool isGranted)
        {
            lock (granted)
            {
                if (isGranted)
                {
                    granted.Add(permission);
                }
                else
                {
                    granted.Remove(permission);
                }
            }
        }

#if NET
        /// <summary>
        /// The answer to a request, as the activity passes it on.
        /// </summary>
        internal static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
            {
                Record(permissions[i], grantResults[i] == Android.Content.PM.Permission.Granted);
            }

            TaskCompletionSource<PermissionStatus> request;
            lock (requests)
            {
                if (!requests.TryGetValue(requestCode, out request))
                {
                    return;
                }
                requests.Remove(requestCode);
            }
            request.TrySetResult(grantResults.All(r => r == Android.Content.PM.Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
#endif

        public abstract class BasePermission
        {
            /// <summary>
            /// The Android permissions this one stands for.
            /// </summary>
            internal abstract string[] RequiredPermissions { get; }

            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(StatusOf(RequiredPermissions));
            }

            public virtual async Task<PermissionStatus> RequestAsync()
            {
                var status = await CheckStatusAsync();
                if (status == PermissionStatus.Granted)
                {
                    return status;
                }
#if NET
                var activity = Platform.CurrentActivity;
                if (activity == null)
                {
                    throw new InvalidOperationException("The current Activity can not be detected. Ensure that you have called Init in your Activity or Application class.");
                }

                var requestCode = Interlocked.Increment(ref lastRequestCode);
                var request = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
                lock (requests)
                {
                    requests[requestCode] = request;
                }

                // The device grants them all and calls the activity back.
                var names = RequiredPermissions;
                activity.OnRequestPermissionsResult(requestCode, names, names.Select(n => Android.Content.PM.Permission.Granted).ToArray());
                return await request.Task;
#else
                foreach (var name in RequiredPermissions)
                {
                    Record(name, true);
                }
                return PermissionStatus.Granted;
#endif
            }
        }

        public class Camera : BasePermission
        {
            internal override string[] RequiredPermissions => new[] { "android.permission.CAMERA" };
        }

        public class StorageWrite : BasePermission
        {
            internal override string[] RequiredPermissions => new[] { "android.permission.WRITE_EXTERNAL_STORAGE" };
        }

        public class LocationWhenInUse : BasePermission
        {
            internal override string[] RequiredPermissions => new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" };
        }

        public class LocationAlways : BasePermission
        {
            internal override string[] RequiredPermissions => new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_BACKGROUND_LOCATION" };
        }
    }
}

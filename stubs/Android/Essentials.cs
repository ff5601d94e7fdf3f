// Stand-in for the Xamarin.Essentials members the app calls: the served package throws off a device and
// has no Android Platform.Init. The answers come from the Phone's state.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }
    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public static class Platform
    {
        internal static Activity Activity;
        static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> pending = new Dictionary<int, TaskCompletionSource<PermissionStatus>>();
        static int requestCode = 1000;

        /// <summary>
        /// Only keeps the activity; the library's Init also hooks the activity's lifecycle
        /// callbacks, and the bundle is ignored here.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => Activity = activity;

        internal static int Pending(TaskCompletionSource<PermissionStatus> request)
        {
            lock (pending) { pending[++requestCode] = request; return requestCode; }
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            TaskCompletionSource<PermissionStatus> request;
            lock (pending)
                if (!pending.Remove(requestCode, out request)) return;
            request.TrySetResult(grantResults[0] == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            internal abstract string Name { get; }
            internal abstract bool Granted { get; }
        }

        public class LocationWhenInUse : BasePermission
        {
            /// <summary>
            /// Only fine location is asked for here, while the library's LocationWhenInUse asks for
            /// coarse and fine location together.
            /// </summary>
            internal override string Name => "android.permission.ACCESS_FINE_LOCATION";
            internal override bool Granted => Phone.LocationPermission;
        }

        public class Camera : BasePermission
        {
            internal override string Name => "android.permission.CAMERA";
            internal override bool Granted => Phone.CameraPermission;
        }

        /// <summary>The first request shows the dialog, answered through the activity; later ones get the remembered answer.</summary>
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new()
        {
            var permission = new T();
            lock (Phone.Asked)
                if (!Phone.Asked.Add(permission.Name))
                    return Task.FromResult(permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            var request = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            Phone.AskPermission(permission.Name, permission.Granted, Platform.Pending(request));
            return request.Task;
        }

        /// <summary>The answer given so far, with no dialog: granted only once the user has allowed it.</summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new()
        {
            var permission = new T();
            lock (Phone.Asked)
                return Task.FromResult(Phone.Asked.Contains(permission.Name) && permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
    }

    public readonly struct DevicePlatform
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed answers, unlike the library, which reads the device's name, model, maker and
        /// Android version.
        /// </summary>
        public static string Name => "Phone";
        public static string Model => "Stand-in";
        public static string Manufacturer => "Stand-in";
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => "11";
    }

    public static class AppInfo
    {
        public static string VersionString => "1.0";
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Phone.Network;
    }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) => Timeout = timeout;
        public TimeSpan Timeout { get; }
    }

    public static class Geolocation
    {
        /// <summary>The phone's fix, waited for up to the request's timeout; null when none comes.</summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // No permission check and no exception for a disabled GPS: this stub waits for a fix
            // until the deadline and then gives null, where the library throws PermissionException
            // or FeatureNotEnabledException.
            var deadline = DateTime.UtcNow + request.Timeout;
            while (Phone.LastFix == null || !Phone.GpsEnabled)
            {
                if (DateTime.UtcNow >= deadline) return null;
                await Task.Delay(100, cancelToken);
            }
            return new Location(Phone.LastFix.Latitude, Phone.LastFix.Longitude);
        }
    }
}

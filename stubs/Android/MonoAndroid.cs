// Stand-in for the Mono.Android members the app calls (activities, services, intents, location,
// cameras, settings, toasts), backed by the Phone's state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnDestroy() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults) { }
        /// <summary>
        /// Removes the activity and calls OnDestroy at once on the calling thread, while Android
        /// only schedules the destruction and runs it later on the main thread.
        /// </summary>
        public void Finish() => Phone.Finish(this);
        public void FinishAffinity()
        {
            Activity[] all;
            // Finishes every activity the phone holds; Android finishes this activity and those
            // below it in its task with the same affinity.
            lock (Phone.Activities) all = Phone.Activities.ToArray();
            foreach (var activity in all) activity.Finish();
        }
    }

    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, [Runtime.GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string CameraService = "camera";
        public const string LocationService = "location";
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public object GetSystemService(string name) => name switch
        {
            CameraService => new Hardware.Camera2.CameraManager(),
            LocationService => Locations.LocationManager.Instance,
            _ => null
        };

        public void StartActivity(Intent intent) => Phone.Launch(intent.Component, intent);
        public void StartService(Intent intent) => Phone.StartService(intent);
    }

    public class ContentResolver { }

    public class Intent
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        public Intent(Context context, Type type) => Component = type;
        public Type Component { get; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.OS
{
    public sealed class Bundle { }
    public class BadParcelableException : Exception { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// The resolver is ignored and only the Android ID is answered; other settings give
            /// null.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Phone.AndroidId : null;
        }
    }
}

namespace Android.Hardware.Camera2
{
    public class CameraManager
    {
        public string[] GetCameraIdList() => Enumerable.Range(0, Phone.Cameras).Select(id => id.ToString()).ToArray();
    }

    public class CameraAccessException : Exception { }
}

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [Runtime.GeneratedEnum] Availability status, Bundle extras);
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";
        internal static readonly LocationManager Instance = new LocationManager();
        internal static readonly List<ILocationListener> Listeners = new List<ILocationListener>();

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Phone.GpsEnabled;

        /// <summary>
        /// Provider, minTime and minDistance are ignored, and a listener registered twice is held
        /// twice, where Android replaces the earlier request.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (Listeners) Listeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (Listeners) Listeners.Remove(listener);
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Phone.Toast(text);
    }
}

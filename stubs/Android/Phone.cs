// Stand-in for the phone and for what Android itself does with the app: the device's state (answers to
// permission requests, GPS, cameras, network), one main-thread loop, launching an activity, following
// StartActivity and StartService intents, and delivering permission answers to the activity.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using SkiaSharp;

namespace Android
{
    public static class Phone
    {
        // Device state, set by the host and the tests before or while the app runs.
        public static bool LocationPermission = true;
        public static bool CameraPermission = true;
        public static bool GpsEnabled = true;
        public static int Cameras = 2;
        public static byte[] CameraFrame = BlankFrame();
        public static Xamarin.Essentials.NetworkAccess Network = Xamarin.Essentials.NetworkAccess.Internet;
        public static Locations.Location LastFix;
        public static string AndroidId = "5f3c9b2e7a1d4c80";

        /// <summary>Told when a toast or a permission dialog is shown, or the app has ended (its last activity finished).</summary>
        public static Action<string> Toast = _ => { };
        public static Action<string> PermissionAsked = _ => { };
        public static Action Ended = () => { };

        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        internal static readonly HashSet<string> Asked = new HashSet<string>();
        static int startId;

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
        static readonly LoopContext context = new LoopContext();

        public static bool OnMainThread => Thread.CurrentThread == mainThread;

        /// <summary>Queues work on the main thread, as Android's main looper does.</summary>
        public static void Post(Action action)
        {
            lock (mainThread)
                if (!mainThread.IsAlive) mainThread.Start();
            queue.Add(action);
        }

        /// <summary>Runs work on the main thread and waits for its result.</summary>
        public static T Run<T>(Func<T> work)
        {
            if (OnMainThread) return work();
            var done = new System.Threading.Tasks.TaskCompletionSource<T>();
            Post(() => { try { done.SetResult(work()); } catch (Exception ex) { done.SetException(ex); } });
            return done.Task.GetAwaiter().GetResult();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine("main thread: " + ex); }
            }
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => { d(state); return 0; });
        }

        /// <summary>Launches an activity as the launcher does: creates it and calls OnCreate on the main thread.</summary>
        public static void Launch(Type activity, Intent intent = null) => Post(() =>
        {
            var created = (Activity)Activator.CreateInstance(activity);
            created.Intent = intent ?? new Intent(Application.Context, activity);
            lock (Activities) Activities.Add(created);
            created.OnCreate(null);
        });

        internal static void StartService(Intent intent) => Post(() =>
        {
            if (!Services.TryGetValue(intent.Component, out var service))
            {
                service = (Service)Activator.CreateInstance(intent.Component);
                Services[intent.Component] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++startId);
        });

        internal static void Finish(Activity activity)
        {
            bool last;
            lock (Activities) { Activities.Remove(activity); last = Activities.Count == 0; }
            activity.OnDestroy();
            if (last) Ended();
        }

        /// <summary>The permission dialog: asked once per permission, answered from the device state.</summary>
        internal static void AskPermission(string permission, bool granted, int requestCode)
        {
            var activity = Xamarin.Essentials.Platform.Activity;
            PermissionAsked(permission + (granted ? ": allowed" : ": denied"));
            Post(() => activity.OnRequestPermissionsResult(requestCode, new[] { permission },
                new[] { granted ? Content.PM.Permission.Granted : Content.PM.Permission.Denied }));
        }

        /// <summary>A GPS fix reaching the registered listeners, on the main thread.</summary>
        public static void Fix(double latitude, double longitude)
        {
            LastFix = new Locations.Location { Latitude = latitude, Longitude = longitude };
            foreach (var listener in Listeners())
                Post(() => listener.OnLocationChanged(LastFix));
        }

        /// <summary>The GPS provider switched on or off by the user.</summary>
        public static void SetGps(bool enabled)
        {
            GpsEnabled = enabled;
            foreach (var listener in Listeners())
                Post(() => { if (enabled) listener.OnProviderEnabled("gps"); else listener.OnProviderDisabled("gps"); });
        }

        static Locations.ILocationListener[] Listeners()
        {
            lock (Locations.LocationManager.Listeners) return Locations.LocationManager.Listeners.ToArray();
        }

        static byte[] BlankFrame()
        {
            using var bitmap = new SKBitmap(480, 640);
            bitmap.Erase(SKColors.White);
            return bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
        }
    }
}

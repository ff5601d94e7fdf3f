// Stand-in for Xamarin.Forms' Android platform: Forms.Init sets the platform services on the Phone's main
// thread, LoadApplication puts the app's page on the Screen and sends Appearing as a renderer does on each
// push and pop, and alerts and action sheets go to the Screen's dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, alert) =>
            {
                var answers = new[] { alert.Accept, alert.Cancel }.Where(answer => answer != null).ToArray();
                Screen.Show(new Dialog(alert.Title, alert.Message, answers, n => alert.SetResult(n == 1 && alert.Accept != null)));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (page, sheet) =>
            {
                var answers = sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(answer => !string.IsNullOrEmpty(answer)).ToArray();
                Screen.Show(new Dialog(sheet.Title, null, answers, n => sheet.SetResult(n == 0 ? null : answers[n - 1])));
            });
        }
    }

    class PhonePlatformServices : IPlatformServices
    {
        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !Phone.OnMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light, where the library follows the phone's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else lock (timers) timers.Remove(timer);
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            _ => 14
        };

        public Ticker CreateTicker() => new PhoneTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Append(typeof(Xaml.Extensions).Assembly).Distinct().ToArray();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// An empty size request: nothing is measured natively, unlike the library, whose renderers
        /// measure each view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        /// <summary>
        /// Loading from a URI and isolated storage both throw here; the library downloads the
        /// stream and opens the app's storage.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Ignored here; the library opens the URI in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() => Phone.Ended();
    }

    class PhoneTicker : Ticker
    {
        /// <summary>
        /// Never started, so SendSignals is never called and ticker-driven animations do not
        /// advance, unlike the library's ticker.
        /// </summary>
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411, 731);
        public override double ScalingFactor => 2.625;
    }

    class PhoneResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            if (application.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1) ((IPageController)stack[stack.Count - 2]).SendDisappearing();
                    Screen.Appear(e.Page);
                };
                navigation.Popped += (sender, e) =>
                {
                    ((IPageController)e.Page).SendDisappearing();
                    Screen.Appear(navigation.CurrentPage);
                };
            }
            Screen.Appear(application.MainPage);
            application.SendStart();
        }
    }
}

// Stand-in for Xamarin.Forms' Android platform: the platform services that Forms needs off a
// renderer, and the debug output written on the console, as logcat shows it.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Ordinary start-ups of the app as users meet them, driven through Phone: first start,
    /// database upgrade, menu, plans list, QR scanning, SMS orders and their replies, preferences,
    /// the about page and push notifications. Most tests share the single app that Phone starts
    /// lazily, with its database, preferences and console, and tests do not run in parallel. New
    /// plans therefore get fresh GUID credentials, list checks are filtered by them, and tests that
    /// change preferences restore them in finally. The start-up tests instead run AndroidHost as a
    /// separate process on a new data folder and then read its preferences XML and SQLite file.
    /// </summary>
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            IsInitialized = true;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Trace.Listeners.Add(new Logcat());
        }

        class Logcat : TraceListener
        {
            public override void Write(string message) => Console.Write(message);
            public override void WriteLine(string message) => Console.WriteLine(message);
        }

        class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// Runs the action at once on the calling thread. Xamarin.Forms on Android instead
            /// posts it to the main looper to run later.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();

            public Ticker CreateTicker() => throw new NotSupportedException("There is no screen to animate.");

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            /// <summary>
            /// Android's sizes of the named font sizes, in scaled pixels.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle:
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("The phone has no network.");

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => throw new NotSupportedException();

            /// <summary>
            /// Calls the callback on the main thread after each interval, until it returns false.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                // Timer callbacks arrive on a thread-pool thread, and BeginInvokeOnMainThread runs
                // inline here, so the callback runs on that thread and not on Android's UI thread.
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication() => Environment.Exit(0);

            /// <summary>
            /// Returns an empty SizeRequest, whereas Xamarin.Forms measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }
}

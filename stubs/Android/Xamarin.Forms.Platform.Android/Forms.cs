// Stand-in for Xamarin.Forms.Platform.Android's start-up (Forms.Init), which the served Xamarin.Forms ships only
// for a real Android: a headless platform running Forms on the phone's main looper.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object dialogs = new object();

        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // Always a phone here; Forms on a device picks Tablet when the screen's smallest width
            // is at least 600 dp.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            // Only renderer exports are registered; Forms on a device also scans for exported
            // cells, image source handlers and fonts.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

            // Page's alerts, action sheets and prompts become dialogs on the screen.
            MessagingCenter.Subscribe<Page, AlertArguments>(dialogs, Page.AlertSignalName, (page, args) =>
            {
                var buttons = new List<string>();
                if (args.Accept != null)
                    buttons.Add(args.Accept);
                if (args.Cancel != null)
                    buttons.Add(args.Cancel);
                new AlertDialog(Context, args.Title, args.Message, buttons, false, answer => args.SetResult(answer == args.Accept)).Show();
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(dialogs, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new List<string>(args.Buttons ?? new string[0]);
                if (args.Destruction != null)
                    buttons.Add(args.Destruction);
                if (args.Cancel != null)
                    buttons.Add(args.Cancel);
                new AlertDialog(Context, args.Title, null, buttons, false, answer => args.SetResult(answer)).Show();
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(dialogs, Page.PromptSignalName, (page, args) =>
            {
                // Answered with a button, or with the text typed before accepting.
                new AlertDialog(Context, args.Title, args.Message, new[] { args.Accept, args.Cancel }, true,
                    answer => args.SetResult(answer == args.Cancel ? null : answer == args.Accept ? args.InitialValue ?? "" : answer)).Show();
            });
            IsInitialized = true;
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme =>
                (Android.App.Application.Context.Resources.Configuration.UiMode & UiMode.NightMask) == UiMode.NightYes ? OSAppTheme.Dark : OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action)
            {
                new Handler(Looper.MainLooper).Post(action);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var handler = new Handler(Looper.MainLooper);
                Action tick = null;
                tick = () =>
                {
                    if (callback())
                        handler.PostDelayed(tick, (long)interval.TotalMilliseconds);
                };
                handler.PostDelayed(tick, (long)interval.TotalMilliseconds);
            }

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
            }

            // Android's text sizes, in dp.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            // Nothing is laid out on the headless screen, so views measure as nothing.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

            /// <summary>
            /// Always throws here, so URI images and other remote streams never load; Forms on a
            /// device downloads them over HTTP.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication());

            /// <summary>
            /// Only prints the address; Forms on a device opens it with a view intent.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("[launcher] " + uri);

            public void QuitApplication() => ((Android.App.Activity)Context).Finish();
        }

        // The app's isolated storage (UriImageSource keeps its image cache there).
        class IsolatedStorage : IIsolatedStorageFile
        {
            readonly System.IO.IsolatedStorage.IsolatedStorageFile store;

            public IsolatedStorage(System.IO.IsolatedStorage.IsolatedStorageFile store) => this.store = store;

            public Task CreateDirectoryAsync(string path)
            {
                store.CreateDirectory(path);
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.DirectoryExists(path));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.FileExists(path));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.GetLastWriteTime(path));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(store.OpenFile(path, mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(store.OpenFile(path, mode, access, share));
        }

        // Animation frames every 16 ms on the main looper while an animation runs.
        class AndroidTicker : Ticker
        {
            readonly Stopwatch clock = new Stopwatch();
            int run;
            bool running;

            protected override void EnableTimer()
            {
                if (running)
                    return;
                running = true;
                int thisRun = ++run;
                clock.Restart();
                var handler = new Handler(Looper.MainLooper);
                Action frame = null;
                frame = () =>
                {
                    if (thisRun != run)
                        return;
                    long step = clock.ElapsedMilliseconds;
                    clock.Restart();
                    SendSignals(step);
                    handler.PostDelayed(frame, 16);
                };
                handler.PostDelayed(frame, 16);
            }

            protected override void DisableTimer()
            {
                running = false;
                run++;
            }
        }

        // A 1080 x 2340 phone at 2.75 px per dp.
        class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed sizes, here 1080 / 2.75 ≈ 392.7 by 2340 / 2.75 ≈ 850.9 dp scaled; Forms on a
            /// device reads them from the display metrics.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 2340);

            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);

            public override double ScalingFactor => 2.75;
        }

        class ResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// Empty here; Forms on a device fills it with the system text styles that
            /// Device.Styles points to.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}

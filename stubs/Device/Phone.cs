// Stand-in for the Android phone LorraZo runs on: it does Android's part and no more. It starts MainActivity on
// its main thread (the main looper: posted work, timers, async continuations), drives the activity's lifecycle,
// shows the screen as text and takes the user's touches and the device's events. Tests use it in-process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.Content.Res;
using Android.OS;
using LorraZo.Droid;
using Newtonsoft.Json.Linq;
using Plugin.FacebookClient;
using Plugin.FirebasePushNotification;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace DeviceStandIn
{
    public class Phone : IDisposable
    {
        readonly object idleGate = new object();
        Looper looper;
        long idles;

        public MainActivity Activity { get; private set; }

        /// <summary>
        /// Exceptions nothing in the app caught (on a phone each would crash the app).
        /// </summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        /// <summary>
        /// Starts the main thread and the app: MainActivity is created, started and resumed.
        /// </summary>
        public void Start()
        {
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Looper.PrepareMainLooper();
                looper = Looper.MyLooper();
                ready.Set();
                Looper.Loop();
            })
            { IsBackground = true, Name = "main" };
            Looper.UncaughtException = e =>
            {
                lock (Crashes)
                    Crashes.Add(e);
                Console.Error.WriteLine("[crash] " + e);
            };
            thread.Start();
            ready.Wait();
            Invoke(() =>
            {
                // Popups are shown over the activity as the popup library's Android part does; then the
                // screen is up to date.
                looper.AddIdleHandler(() =>
                {
                    foreach (var popup in PopupNavigation.Instance.PopupStack)
                        Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(popup, Activity);
                    lock (idleGate)
                    {
                        idles++;
                        Monitor.PulseAll(idleGate);
                    }
                    return true;
                });
                // A new start is a new process: no popup of an earlier phone stays open, and no animation it left running
                // holds the animation clock (its frames were posted to a main loop that has ended).
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    PopupNavigation.Instance.PopAsync(false);
                Xamarin.Forms.Internals.Ticker.SetDefault(null);
                Activity = new MainActivity();
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
            });
        }

        /// <summary>
        /// Runs <paramref name="action"/> on the main thread and waits for it and for the screen to be updated
        /// (the main loop's next idle).
        /// </summary>
        public void Invoke(Action action)
        {
            Invoke<object>(() => { action(); return null; });
        }

        public T Invoke<T>(Func<T> func)
        {
            if (looper.IsCurrentThread)
                return func();
            T result = default(T);
            Exception error = null;
            long idle = 0;
            using (var done = new ManualResetEventSlim())
            {
                new Handler(looper).Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    lock (idleGate)
                        idle = idles + 1;
                    done.Set();
                });
                done.Wait();
            }
            lock (idleGate)
                while (idles < idle)
                    Monitor.Wait(idleGate);
            if (error != null)
                throw error;
            return result;
        }

        /// <summary>
        /// The screen as text: status bar, title, toolbar, the page's content, tabs, popups and dialogs.
        /// </summary>
        public string Screen() => Invoke(() => ScreenReader.Read(Activity).Text);

        /// <summary>
        /// Waits until the screen shows <paramref name="text"/> and returns the screen.
        /// </summary>
        public string WaitFor(string text, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                string screen = Screen();
                if (screen.Contains(text))
                    return screen;
                if (clock.Elapsed > timeout)
                    throw new TimeoutException($"\"{text}\" not on the screen after {timeout.TotalSeconds} s:{Environment.NewLine}{screen}");
                Thread.Sleep(50);
            }
        }

        public string WaitFor(string text) => WaitFor(text, TimeSpan.FromSeconds(20));

        /// <summary>
        /// Types <paramref name="text"/> into the field named <paramref name="name"/> (x:Name, placeholder or title):
        /// entries, editors, search bars, pickers (an item), date pickers (yyyy-MM-dd), time pickers (HH:mm), steppers.
        /// </summary>
        public void Type(string name, string text)
        {
            Invoke(() =>
            {
                var screen = ScreenReader.Read(Activity);
                NoDialog(screen);
                var target = screen.Find(name, true) ?? throw new ArgumentException($"No field \"{name}\" on the screen.");
                target.Type(text);
            });
        }

        /// <summary>
        /// Taps what shows <paramref name="text"/> (or has it as x:Name): a button, toolbar item, tappable text or
        /// area, link, cell, list row, tab, segment, switch, appointment, or a date (and time) on a schedule.
        /// </summary>
        public void Tap(string text)
        {
            Invoke(() =>
            {
                var screen = ScreenReader.Read(Activity);
                NoDialog(screen);
                var target = screen.Find(text, false);
                if (target != null)
                    target.Tap();
                else if (screen.Schedules.Count > 0 && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                    screen.Schedules[screen.Schedules.Count - 1].TapCell(date);
                else
                    throw new ArgumentException($"Nothing to tap named \"{text}\" on the screen.");
            });
        }

        /// <summary>
        /// Swipes the carousel on the screen to its next item.
        /// </summary>
        public void Swipe()
        {
            Invoke(() =>
            {
                var screen = ScreenReader.Read(Activity);
                NoDialog(screen);
                if (screen.Carousels.Count == 0)
                    throw new InvalidOperationException("Nothing to swipe on the screen.");
                var carousel = screen.Carousels[screen.Carousels.Count - 1];
                var items = carousel.ItemsSource.Cast<object>().ToList();
                int position = (carousel.CurrentItem != null ? items.IndexOf(carousel.CurrentItem) : carousel.Position) + 1;
                if (position >= items.Count)
                    return;
                var controller = (Xamarin.Forms.IElementController)carousel;
                controller.SetValueFromRenderer(Xamarin.Forms.CarouselView.PositionProperty, position);
                controller.SetValueFromRenderer(Xamarin.Forms.CarouselView.CurrentItemProperty, items[position]);
            });
        }

        /// <summary>
        /// Pulls the list on the screen down, as its swipe-to-refresh does.
        /// </summary>
        public void Pull()
        {
            Invoke(() =>
            {
                var screen = ScreenReader.Read(Activity);
                NoDialog(screen);
                var list = screen.Lists.LastOrDefault(l => l.IsPullToRefreshEnabled) ?? throw new InvalidOperationException("Nothing to pull on the screen.");
                ((Xamarin.Forms.IListViewController)list).SendRefreshing();
            });
        }

        /// <summary>
        /// Answers the dialog on top with one of its buttons, or with a typed text when it asks for one.
        /// </summary>
        public void Answer(string choice)
        {
            Invoke(() =>
            {
                var dialogs = Activity.Dialogs;
                if (dialogs.Count == 0)
                    throw new InvalidOperationException("No dialog is open.");
                var dialog = dialogs[dialogs.Count - 1];
                string button = dialog.Buttons.FirstOrDefault(b => string.Equals(b, choice, StringComparison.OrdinalIgnoreCase));
                dialog.Answer(button ?? choice);
            });
        }

        /// <summary>
        /// The back key: closes the dialog on top (its last button), else the popup on top, else goes to the activity.
        /// </summary>
        public void Back()
        {
            Invoke(() =>
            {
                var dialogs = Activity.Dialogs;
                if (dialogs.Count > 0)
                {
                    var dialog = dialogs[dialogs.Count - 1];
                    dialog.Answer(dialog.Buttons[dialog.Buttons.Count - 1]);
                    return;
                }
                var popups = PopupNavigation.Instance.PopupStack;
                if (popups.Count > 0)
                {
                    popups[popups.Count - 1].SendBackButtonPressed();
                    return;
                }
                Activity.OnBackPressed();
                if (Activity.IsFinishing)
                    Activity.PerformPause();
            });
        }

        public void PushToken(string token)
        {
            Invoke(() => CrossFirebasePushNotification.Current.RaiseTokenRefresh(token));
        }

        /// <summary>
        /// A push notification arrives with <paramref name="data"/>; with <paramref name="opened"/> the user also taps it.
        /// </summary>
        public void Push(IDictionary<string, object> data, bool opened = false)
        {
            Invoke(() =>
            {
                CrossFirebasePushNotification.Current.RaiseNotificationReceived(data);
                if (opened)
                    CrossFirebasePushNotification.Current.RaiseNotificationOpened(data);
            });
        }

        public void DeepLink(string uri)
        {
            Invoke(() => Xamarin.Forms.Application.Current.SendOnAppLinkRequestReceived(new Uri(uri)));
        }

        /// <summary>
        /// Switches the system's dark theme from the settings: the app is paused, the mode changes, the app resumes.
        /// </summary>
        public void NightMode(bool on)
        {
            Invoke(() =>
            {
                Activity.PerformPause();
                Android.App.Application.Context.Resources.Configuration.UiMode = UiMode.TypeNormal | (on ? UiMode.NightYes : UiMode.NightNo);
                Activity.PerformResume();
            });
        }

        public void Network(bool on)
        {
            Invoke(() => Connectivity.SetNetworkAccess(on ? NetworkAccess.Internet : NetworkAccess.None));
        }

        public void Sleep()
        {
            Invoke(() => Activity.PerformPause());
        }

        public void Resume()
        {
            Invoke(() => Activity.PerformResume());
        }

        /// <summary>
        /// The image the camera or gallery hands over next (null: the user cancels).
        /// </summary>
        public void Photo(string path)
        {
            MediaImplementation.NextFile = path;
        }

        /// <summary>
        /// The Google account picked at the next sign-in (null id: the user cancels).
        /// </summary>
        public void Google(string id, string email, string name, string picture = null)
        {
            GoogleClientManager.NextAccount = id == null ? null : new GoogleUser
            {
                Id = id,
                Email = email,
                Name = name,
                GivenName = FirstName(name),
                FamilyName = LastName(name),
                Picture = new Uri(picture ?? "https://photos.example/" + id + ".jpg")
            };
        }

        /// <summary>
        /// The Facebook account used at the next sign-in (null id: the user cancels).
        /// </summary>
        public void Facebook(string id, string email, string name, string picture = null)
        {
            FacebookClientManager.NextAccount = id == null ? null : new JObject
            {
                ["id"] = id,
                ["email"] = email,
                ["name"] = name,
                ["first_name"] = FirstName(name),
                ["last_name"] = LastName(name),
                ["picture"] = new JObject { ["data"] = new JObject { ["url"] = picture ?? "https://photos.example/" + id + ".jpg" } }
            };
        }

        /// <summary>
        /// Adds a contact to the phone's address book.
        /// </summary>
        public void Contact(string name, string email, string phone)
        {
            Invoke(() => Contacts.OnDevice.Add(new Contact(null, null, null, null, null, null,
                string.IsNullOrEmpty(phone) ? new ContactPhone[0] : new[] { new ContactPhone(phone) },
                string.IsNullOrEmpty(email) ? new ContactEmail[0] : new[] { new ContactEmail(email) }, name)));
        }

        public void Dispose()
        {
            looper?.Quit();
        }

        static void NoDialog(ScreenReader screen)
        {
            if (screen.Dialogs != null && screen.Dialogs.Count > 0)
                throw new InvalidOperationException("A dialog is open: answer it first.");
        }

        static string FirstName(string name) => name.Split(' ')[0];

        static string LastName(string name) => name.Contains(' ') ? name.Substring(name.IndexOf(' ') + 1) : "";
    }
}

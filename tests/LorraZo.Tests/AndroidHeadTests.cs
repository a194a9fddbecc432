/*
 * Drives the app's Android head through the Phone driver and checks what its platform code does.
 * The first test checks that the page background follows the night-mode flag of the Android
 * Configuration. The second checks the status bar colour and icons across the splash, login,
 * portal page and wizard. The third checks the custom renderers: label padding and text size, web
 * view touches, entry colours and the save button's text colour. Config is one static object
 * shared by every test, so each test that changes UiMode puts it back to day mode in a finally
 * block. Renderer finds a named view on the page in front and returns its Android renderer.
 */
using System;
using System.Linq;
using System.Net.Http;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using DeviceStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LorraZo.Tests
{
    public class AndroidHeadTests : AppTest
    {
        /// <summary>
        /// Read once from the application context and shared by every test in the class, so a
        /// UiMode that one test changes stays for the next test unless it is reset.
        /// </summary>
        static readonly Configuration Config = Android.App.Application.Context.Resources.Configuration;

        [Fact]
        public void ThemeFollowsNightModeOnStartAndResume()
        {
            // Night mode is on before the app starts, so the first page must already have the dark
            // theme.
            Config.UiMode = UiMode.TypeNormal | UiMode.NightYes;
            try
            {
                Phone.Start();
                Phone.WaitFor("Log in");
                Func<Color> background = () => Phone.Invoke(() => ((NavigationPage)Application.Current.MainPage).CurrentPage.BackgroundColor);
                // #212121 is the page background expected in night mode; after the switch to day
                // mode, the page in front must be #F7F9FE.
                Assert.Equal(Color.FromHex("#212121"), background());
                Phone.NightMode(false);
                Assert.Equal(Color.FromHex("#F7F9FE"), background());
                Phone.Sleep();
                // While the app is asleep, UiMode is set to name neither night nor day, and
                // resuming is expected to throw NotSupportedException rather than pick a theme.
                Config.UiMode = UiMode.TypeNormal;
                Assert.Throws<NotSupportedException>(() => Phone.Resume());
            }
            finally
            {
                // Puts day mode back so that later tests, which read the same Configuration, start
                // in day mode.
                Config.UiMode = UiMode.TypeNormal | UiMode.NightNo;
            }
        }

        [Fact]
        public void StatusBarHiddenBySplashShownByLoginStyledByHomeAndPortalWizard()
        {
            var email = NewEmail();
            AddUser(email, "Str0ng!pass", "customer");
            Phone.Start();
            Phone.WaitFor("Log in");
            Phone.WaitFor("[status bar #FF000000, light icons]");
            // IsPortal is set on the UI thread before logging in, so the login leads to the portal
            // page with its light bar and dark icons.
            Phone.Invoke(() => App.IsPortal = true);
            LogIn(email);
            Phone.WaitFor("Your municipality's portal");
            Phone.WaitFor("[status bar #FFEFEFF4, dark icons]");
            Idle();
            try
            {
                // With night mode on, leaving the wizard must give the black bar with light icons.
                Phone.NightMode(true);
                Phone.Swipe();
                Phone.Swipe();
                Phone.Tap("Let's go");
                Phone.WaitFor("[status bar #FF000000, light icons]");
            }
            finally
            {
                Config.UiMode = UiMode.TypeNormal | UiMode.NightNo;
            }
            Idle();
            // The first Phone is disposed before a second one starts. With the configuration back
            // in day mode, the second launch must first show the status bar hidden and then the
            // light bar with dark icons.
            Phone.Dispose();
            using (var again = new Phone())
            {
                again.Start();
                Assert.Contains("[status bar hidden]", again.Screen());
                again.WaitFor("[status bar #FFEFEFF4, dark icons]");
            }
        }

        [Fact]
        public void RenderersApplyToTheViewsShown()
        {
            string email = NewEmail(), owner = NewEmail();
            var userId = AddUser(email, "Str0ng!pass", "customer");
            AddUser(owner, "Str0ng!pass", "business");
            var shop = "Shop " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Tomorrow keeps the slot in the future. Its DayOfWeek as an int (Sunday is 0) is the
            // only day the office opens, from 10:00 to 11:00.
            var tomorrow = DateTime.Today.AddDays(1);
            var id = PortalOffice(owner, shop, ((int)tomorrow.DayOfWeek, "10:00", "11:00"));
            using (var http = new HttpClient())
            {
                // Rows are added straight to the backend tables as the owner, whose token goes in
                // the X-ZUMO-AUTH header. One row links the customer to the office, and one adds a
                // 30-minute Haircut with capacity 1.
                http.DefaultRequestHeaders.Add("X-ZUMO-AUTH", Token(owner, "Str0ng!pass"));
                http.PostAsJsonAsync(Backend + "/tables/Customer", new { BusinessId = id, UserId = userId }).Wait();
                http.PostAsJsonAsync(Backend + "/tables/Service", new { BusinessId = id, ServiceName = "Haircut", Duration = 30, Capacity = 1 }).Wait();
            }
            OwnerRegistersTheOffice(owner, "Str0ng!pass", id);
            Phone.Start();
            Phone.WaitFor("Log in");
            // The login page's lblShowPass label must have no font padding, and its text size must
            // be set in dip and equal the Forms FontSize.
            var label = (LabelRenderer)Renderer("lblShowPass");
            Assert.False(label.Control.IncludeFontPadding);
            Assert.Equal((float)label.Element.FontSize, label.Control.TextSize);
            Assert.Equal(Android.Util.ComplexUnitType.Dip, label.Control.TextSizeUnit);

            Phone.Tap("Privacy Policy");
            Phone.WaitFor("[web]");
            // A touch-down on the web view must ask the window's decor view not to intercept
            // touches; the test reads this from DisallowInterceptTouchEvent.
            Phone.Invoke(() => Renderer("WebPage").View.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0)));
            Assert.True(Phone.Activity.Window.DecorView.DisallowInterceptTouchEvent);
            Phone.Back();

            Phone.Invoke(() => App.IsAppIOEnabled = false);
            LogIn(email);
            Phone.WaitFor("[tabs]");
            Idle();
            Phone.Tap("More");
            Phone.Tap("Profile and settings");
            Phone.Tap("Personal details");
            Phone.WaitFor("UserProfileFirstName");
            var entry = ((EntryRenderer)Renderer("UserProfileFirstName")).Control;
            // Zero as an Android colour is fully transparent, so both the entry's background fill
            // and its hint text colour must be transparent.
            Assert.Equal(0, ((GradientDrawable)entry.Background).Color);
            Assert.Equal(0, entry.HintTextColors.DefaultColor);

            Phone.Back();
            Phone.Back();
            Phone.Tap("Schedule");
            Phone.Tap("BtnAddAppointment");
            Phone.WaitFor(shop);
            Phone.Tap(shop);
            Phone.WaitFor("Haircut");
            Phone.Tap("Haircut");
            Phone.WaitFor("Confirm booking");
            // The page's own sync popup covers it until the sync is over, and its refresh drops a slot picked before.
            Idle();
            var save = (ButtonRenderer)Renderer("BtnSave");
            // Before a slot is picked, the save button's text is DimGray.
            Assert.Equal(Android.Graphics.Color.DimGray, Phone.Invoke(() => save.Control.CurrentTextColor));
            Phone.Type("DayDateSelection", tomorrow.ToString("yyyy-MM-dd"));
            // Waiting for 10:30, which fits the 10:00 to 11:00 hours with a 30-minute service,
            // makes sure the slots for the typed date are listed before 10:00 is tapped.
            Phone.WaitFor("10:30");
            Phone.Tap("10:00");
            // Once a slot is picked, the text takes the element's own TextColor, converted to an
            // Android colour int.
            Assert.Equal((int)save.Element.TextColor.ToAndroid(), Phone.Invoke(() => save.Control.CurrentTextColor));
        }

        /// <summary>
        /// Fills the login form with the password that every user in these tests is given.
        /// </summary>
        void LogIn(string email)
        {
            Phone.Type("emailEntry", email);
            Phone.Type("passwordEntry", "Str0ng!pass");
            Phone.Tap("btnLogin");
        }

        /// <summary>
        /// Runs on the UI thread through Phone.Invoke. It starts from the top modal page, or from
        /// MainPage when there is none, and steps through container pages to their current page. It
        /// then finds the named view there and returns that view's Android renderer.
        /// </summary>
        IVisualElementRenderer Renderer(string name) => Phone.Invoke(() =>
        {
            var app = Application.Current;
            Page page = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            while (page is IPageContainer<Page> container)
                page = container.CurrentPage;
            return Platform.GetRenderer(page.FindByName<VisualElement>(name));
        });
    }
}

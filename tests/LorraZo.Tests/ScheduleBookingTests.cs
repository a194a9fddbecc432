/*
 * UI tests of the schedule and booking flows, which create a business user with one service and
 * one customer through the backend's REST tables. The app is then driven to show, book, move and
 * cancel appointments. The tests check the saved rows and the push and io messages the backend
 * records. Business stores the business's token and row ids in fields, so later Send, Appointment
 * and Appointments calls act as that business. Row names carry a per-test tag, so screen text from
 * other tests' rows cannot match.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using DeviceStandIn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xunit;

namespace LorraZo.Tests
{
    public class ScheduleBookingTests : AppTest
    {
        const string Pw = "Str0ng!pass";
        static readonly HttpClient Http = new HttpClient();
        static readonly DateTime Tomorrow = DateTime.Today.AddDays(1);
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own eight hex
        /// characters here.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// These fields are set by Business and read by Send, Appointment, Appointments and the
        /// text helpers. While token is null, requests are sent without the auth header.
        /// </summary>
        string token, businessId, customerId, serviceId;

        JToken Send(string method, string path, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Backend + path);
            if (token != null)
                request.Headers.Add("X-ZUMO-AUTH", token);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = Http.SendAsync(request).Result;
            // Any failure status yields null instead of throwing, which lets a caller poll until a
            // row is gone.
            return response.IsSuccessStatusCode ? JToken.Parse(response.Content.ReadAsStringAsync().Result) : null;
        }

        /// <summary>
        /// A business user (returns the email) with a 30-minute service, working hours 09:00-11:00 on
        /// <paramref name="day"/> (every day when null) and a customer with a device, email and fiscal code.
        /// </summary>
        string Business(int capacity = 1, int? day = null)
        {
            var email = NewEmail();
            AddUser(email, Pw, "business", "", "Bo");
            token = Token(email, Pw);
            // Day numbers follow DayOfWeek, from 0 for Sunday to 6 for Saturday. A null day gives
            // all seven days, each from 09:00 to 11:00.
            businessId = PortalOffice(email, "Shop " + tag, (day == null ? Enumerable.Range(0, 7) : new[] { day.Value }).Select(d => (d, "09:00", "11:00")).ToArray());
            serviceId = (string)Send("POST", "/tables/Service", new { BusinessId = businessId, ServiceName = "Cut " + tag, Duration = 30, Capacity = capacity, Color = "#FF0000" })["Id"];
            // The customer's device id, email and fiscal code are the values the push and io
            // messages are later matched on.
            customerId = (string)Send("POST", "/tables/Customer", new { BusinessId = businessId, Fullname = "Ann " + tag, Email = tag + "@mail.example", DeviceId = "dev-" + tag, FiscalCode = "rssmra80a01h501u" })["Id"];
            return email;
        }

        /// <summary>
        /// Returns the new row's Id. The business argument lets a test place rows on another
        /// office, and those rows must not count against this office's slots.
        /// </summary>
        string Appointment(DateTime start, int minutes = 30, string business = null) =>
            (string)Send("POST", "/tables/Appointment", new { BusinessId = business ?? businessId, BusinessName = "Shop " + tag, CustomerId = customerId, CustomerName = "Ann " + tag, ServiceId = serviceId, ServiceName = "Cut " + tag, Color = "#FF0000", StartDate = start, EndDate = start.AddMinutes(minutes) })["Id"];

        JArray Appointments() => (JArray)Send("GET", "/tables/Appointment?$filter=BusinessId eq '" + businessId + "'");

        static void Until(Func<bool> done)
        {
            // Polls every 50 ms and throws TimeoutException once 402 checks have failed, which
            // takes about 20 seconds.
            for (var i = 0; !done(); i++)
            {
                if (i > 400)
                    throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The last message of <paramref name="kind"/> (push, io) the backend recorded with all <paramref name="texts"/> in it.
        /// </summary>
        static JToken Sent(string kind, params string[] texts)
        {
            JToken found = null;
            Until(() =>
            {
                // A message matches when its kind is equal and its whole JSON text contains every
                // given text. The last match wins, and polling continues until one exists.
                found = Data()["messages"].LastOrDefault(m => (string)m["kind"] == kind && texts.All(m.ToString().Contains));
                return found != null;
            });
            return found;
        }

        // Logs in and waits for the schedule's first-start work and sync to end.
        void LogIn(string email)
        {
            StartAndLogIn(email, Pw);
            Idle();
        }

        void TapWhen(string text)
        {
            Phone.WaitFor(text);
            Phone.Tap(text);
        }

        // Calendar cell → customer → service: the booking page on that cell's day.
        void OpenBooking(DateTime cell)
        {
            // Calendar cells are addressed by their date and time text; for example, tomorrow at
            // noon is tomorrow's yyyy-MM-dd followed by 12:00.
            Phone.Tap(cell.ToString("yyyy-MM-dd HH:mm"));
            TapWhen("Ann " + tag);
            TapWhen("Cut " + tag);
            Phone.WaitFor("Confirm booking");
        }

        // Books once the page's own sync is over: its busy popup covers the page until then.
        void Book(string slot)
        {
            Idle();
            TapWhen(slot);
            Phone.Tap("Confirm booking");
            Phone.Answer("Yes");
            Phone.WaitFor("[tabs]");
        }

        // Month view: tomorrow's inline list, then its appointment's actions.
        void OpenAppointment()
        {
            Phone.Tap(Tomorrow.ToString("yyyy-MM-dd"));
            TapWhen("Ann " + tag + " [Cut " + tag + "]");
        }

        [Fact]
        public void ScheduleShowsAppointmentsInEachViewSyncsAndWarnsOffline()
        {
            var email = Business();
            Appointment(DateTime.Today.AddHours(8));
            StartAndLogIn(email, Pw);
            // The schedule opens in day view, and each button tap cycles through week, month and
            // back to day.
            Phone.WaitFor("08:00-08:30 Ann " + tag + " [Cut " + tag + "]");
            Phone.Tap("BtnScheduleView");
            Phone.WaitFor("[schedule WeekView");
            Phone.Tap("BtnScheduleView");
            Phone.WaitFor("[schedule MonthView");
            Phone.Tap("BtnScheduleView");
            Phone.WaitFor("[schedule DayView");
            // Rows added on the backend must appear after leaving and reopening the schedule tab,
            // and after the app sleeps and resumes.
            Appointment(DateTime.Today.AddHours(9));
            Phone.Tap("News");
            Phone.Tap("Schedule");
            Phone.WaitFor("09:00-09:30 Ann " + tag);
            Appointment(DateTime.Today.AddHours(10));
            Phone.Sleep();
            Phone.Resume();
            Phone.WaitFor("10:00-10:30 Ann " + tag);
            try
            {
                Phone.Network(false);
                Phone.WaitFor("No Internet connection.");
            }
            finally
            {
                Phone.Network(true);
            }
            // Once the network is back, the warning must disappear by itself.
            Until(() => !Phone.Screen().Contains("No Internet connection."));
        }

        [Fact]
        public void BusinessBooksAFreeSlotForACustomer()
        {
            LogIn(Business());
            OpenBooking(Tomorrow.AddHours(12));
            Idle();
            TapWhen("09:00 | 09:30");
            // Another day is picked: a slot of that day has to be chosen.
            Phone.Type("DayDateSelection", Tomorrow.AddDays(1).ToString("yyyy-MM-dd"));
            Assert.Contains("[button] Confirm booking (disabled)", Phone.Screen());
            Book("10:00 | 10:30");
            // Only the second slot choice is saved: a single row, on the day after tomorrow at
            // 10:00.
            var saved = Appointments().Single();
            Assert.Equal(customerId, (string)saved["CustomerId"]);
            Assert.Equal(Tomorrow.AddDays(1).AddHours(10), (DateTime)saved["StartDate"]);
            // The push is addressed to the customer's device and carries the customer's email,
            // while the io message carries the fiscal code.
            Assert.Equal(tag + "@mail.example", (string)Sent("push", "dev-" + tag)["email"]);
            Assert.Equal("rssmra80a01h501u", (string)Sent("io", "Ann " + tag)["fiscalcode"]);
        }

        [Fact]
        public void CustomerBooksAServiceOfABusiness()
        {
            // Business() runs before businessId is read as the third argument, so the field is
            // already set when it is passed.
            OwnerRegistersTheOffice(Business(), Pw, businessId);
            var email = NewEmail();
            AddUser(email, Pw, "customer", "", "Cy");
            // The preference is set before the login, so the app starts with it set to true.
            Preferences.Set("AppIOBannerShowed", "true");
            LogIn(email);
            Phone.Tap("BtnAddAppointment");
            TapWhen("Shop " + tag);
            TapWhen("Cut " + tag);
            Phone.Type("DayDateSelection", Tomorrow.ToString("yyyy-MM-dd"));
            Book("10:00 | 10:30");
            var saved = Appointments().Single();
            Assert.Equal("Cy Test", (string)saved["CustomerName"]);
            Assert.Equal(Tomorrow.AddHours(10), (DateTime)saved["StartDate"]);
            // The business is notified through a push addressed by its business id, and the
            // message names the customer and the service.
            Assert.Contains("Cy Test [Cut " + tag + "]", (string)Sent("push", "GetDevicesIdFromBusinessId=" + businessId)["message"]);
        }

        [Fact]
        public void BusinessSeesMovesAndCancelsAnAppointment()
        {
            var email = Business();
            var id = Appointment(Tomorrow.AddHours(9));
            LogIn(email);
            Phone.Tap("BtnScheduleView");
            // Two taps move from day view to month view, which is where OpenAppointment works.
            Phone.Tap("BtnScheduleView");
            OpenAppointment();
            Phone.Answer("Details");
            Assert.Contains("Ann " + tag + " [Cut " + tag + "]", Phone.WaitFor("-- dialog: Details"));
            Phone.Answer("OK");
            OpenAppointment();
            Phone.Answer("Change appointment");
            Book("10:30 | 11:00");
            // Moving the appointment keeps the same row and changes its start to 10:30.
            Assert.Equal(Tomorrow.AddHours(10.5), (DateTime)Send("GET", "/tables/Appointment/" + id)["StartDate"]);
            OpenAppointment();
            Phone.Answer("Delete appointment");
            Phone.Answer("Closed for holiday");
            Assert.Equal("dev-" + tag, (string)Sent("push", "[Cut " + tag + "] Note: Closed for holiday.")["deviceid"]);
            // The io message puts the service and the note in double asterisks and carries the
            // fiscal code in capitals.
            Assert.Equal("RSSMRA80A01H501U", (string)Sent("io", "**Cut " + tag + "**", "**Closed for holiday**")["fiscalcode"]);
            // Send returns null once the row is gone, which ends the wait.
            Until(() => Send("GET", "/tables/Appointment/" + id) == null);
        }

        [Fact]
        public void FreeSlotsFollowWorkingHoursCapacityAndOverlaps()
        {
            var email = Business(2, (int)Tomorrow.DayOfWeek);
            var other = Guid.NewGuid().ToString();
            // With capacity 2 and hours from 09:00 to 11:00, 09:00 holds two rows and is full.
            // 09:30 is free because the other office's rows do not count. 10:00 is full with the
            // 10:00 row and the 10:15–10:45 row, and 10:30 overlaps only the 10:15 row, so it is
            // free.
            foreach (var (hour, minutes, business) in new[] { (9.0, 30, businessId), (9.0, 30, businessId), (10.0, 30, businessId), (10.25, 30, businessId), (9.5, 30, other), (9.5, 30, other) })
                Appointment(Tomorrow.AddHours(hour), minutes, business);
            LogIn(email);
            OpenBooking(Tomorrow.AddHours(12));
            var rows = Phone.WaitFor("[row]").Split('\n').Where(l => l.StartsWith("[row]")).Select(l => l.Trim());
            Assert.Equal(new[] { "[row] 09:30 | 10:00", "[row] 10:30 | 11:00" }, rows);
            Phone.Type("DayDateSelection", Tomorrow.AddDays(1).ToString("yyyy-MM-dd"));
            // Working hours exist only on tomorrow's weekday, so the next day is closed and lists
            // no slots.
            Assert.DoesNotContain("[row]", Phone.WaitFor("The office is closed on this day."));
        }

        [Fact]
        public void FirstStartSetsAnEmptyRoleToCustomerThenShowsTheIOWizard()
        {
            var email = NewEmail();
            AddUser(email, Pw);
            StartAndLogIn(email, Pw);
            // A user created without a role is set to customer by the first start.
            Until(() => Preferences.Get("Role", "") == "customer");
            Idle();
            Phone.Dispose();
            // A second phone with FirstStart set again replays the first start and shows the
            // three-page wizard.
            App.FirstStart = true;
            using (var again = new Phone())
            {
                again.Start();
                again.WaitFor("[carousel 1/3]");
                again.Swipe();
                again.Swipe();
                // The last page's button opens the io app's store page and then goes on to the
                // tabs.
                again.Tap("BtnDownloadIO");
                again.WaitFor("[tabs]");
            }
            Assert.Contains("https://store.example/apps/io", Launcher.Opened);
        }

        [Fact]
        public void PortalTenantShowsThePortalWizard()
        {
            var email = NewEmail();
            AddUser(email, Pw, "customer");
            Phone.Start();
            Phone.WaitFor("Log in");
            // The flag is set after the login page appears and before the login, so the login
            // takes the portal path.
            Phone.Invoke(() => App.IsPortal = true);
            Phone.Type("emailEntry", email);
            Phone.Type("passwordEntry", Pw);
            Phone.Tap("btnLogin");
            Phone.WaitFor("Your municipality's portal");
            Phone.Swipe();
            Phone.Swipe();
            Phone.Tap("BtnClose");
            Phone.WaitFor("[tabs]");
            // Closing the wizard hands the portal's login page, under App.CdPortal, to the
            // launcher.
            Assert.Contains(App.CdPortal + "/loginspid/", Launcher.Opened);
        }
    }
}

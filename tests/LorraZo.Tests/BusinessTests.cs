/*
 * Drives the business side of the app through the Phone driver against the backend. It covers
 * turning a portal office into a business by registering it, and managing services, customers
 * (including from the phone's contacts), message templates and working hours. It also covers an
 * office set up by the portal, which customers can find. Office stores the new user's token and
 * business id in fields that Rows and the direct backend calls then use, so a test must call it
 * before those. Each test checks both what the screen shows and the rows the backend holds.
 */
using System.Linq;
using System.Net.Http;
using LorraZo.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xunit;

namespace LorraZo.Tests
{
    public class BusinessTests : AppTest
    {
        /// <summary>
        /// The password given to every user these tests create, used again to log in and to get
        /// tokens.
        /// </summary>
        const string Pw = "Str0ng!pass";
        /// <summary>
        /// A shared client with no token, used only for the UserExists call.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Set by Office, or directly by a test, and read by Rows and the backend calls, so they
        /// always belong to the last office the running test created.
        /// </summary>
        string token, businessId;

        /// <summary>
        /// The rows of a table that belong to the current office, read with an OData $filter on
        /// BusinessId and the current token.
        /// </summary>
        JArray Rows(string table) => JArray.Parse(Send("GET", "/tables/" + table + "?$filter=BusinessId eq '" + businessId + "'", token));

        /// <summary>
        /// A user of an office the portal has set up (disabled until registered in the app); returns the email.
        /// </summary>
        string Office(string role, params (int day, string start, string end)[] hours)
        {
            var email = NewEmail();
            AddUser(email, Pw, role, "", "Bo");
            token = Token(email, Pw);
            businessId = PortalOffice(email, "Bo Barber", hours);
            return email;
        }

        /// <summary>
        /// After login the app asks the user to complete the setup. The dialog is answered, the app
        /// is left to settle, and then the named entry of the More page is opened.
        /// </summary>
        void LogInAsBusiness(string email, string menu)
        {
            StartAndLogIn(email, Pw);
            Phone.WaitFor("complete the setup");
            Phone.Answer("OK");
            Idle();
            Phone.Tap("More");
            Phone.Tap(menu);
        }

        /// <summary>
        /// Goes through the welcome wizard with two swipes and its Download button, then waits
        /// until the app is idle.
        /// </summary>
        void LogInPastTheWizard(string email)
        {
            StartAndLogIn(email, Pw);
            Phone.WaitFor("Welcome");
            Idle();
            Phone.Swipe();
            Phone.Swipe();
            Phone.Tap("Download");
            Idle();
        }

        [Fact]
        public void RegisteringTheOfficeMakesTheUserABusiness()
        {
            var email = Office("customer");
            // A row of another user for the same office, added first so the test can check that
            // registering leaves it alone.
            var other = JObject.Parse(Send("POST", "/tables/Customer", token, new { UserId = "someone", BusinessId = businessId, Fullname = "Cy Other", DeviceId = "their-token" }));
            LogInPastTheWizard(email);
            Restart();
            // The id of the logged-in user, as the app keeps it in Preferences.
            var id = Phone.Invoke(() => Preferences.Get("UserId", ""));
            // The user's Customer rows are grouped by office: the new office must be among them,
            // and no office may appear twice.
            var mine = JArray.Parse(Send("GET", "/tables/Customer?$filter=UserId eq '" + id + "'", token));
            Assert.Contains(mine, r => (string)r["BusinessId"] == businessId);
            Assert.All(mine.GroupBy(r => (string)r["BusinessId"]), rows => Assert.Single(rows));
            other = JObject.Parse(Send("GET", "/tables/Customer/" + other["Id"], token));
            // The other user's name and device token must be unchanged.
            Assert.Equal(new[] { "Cy Other", "their-token" }, new[] { (string)other["Fullname"], (string)other["DeviceId"] });
            Phone.Tap("More");
            Phone.Tap("Office on the portal");
            // The portal office page must show the office name in entryBusinessName.
            Assert.Contains("[entry entryBusinessName] \"Bo Barber\"", Phone.WaitFor("1 Main St"));
            Phone.Tap("Close");
            Phone.WaitFor("Your business is saved");
            Phone.Answer("OK");
            Phone.WaitFor("== Working hours ==");
            // The backend must now report the user's role as business.
            Assert.Equal("business", (string)JObject.Parse(Http.GetStringAsync(Backend + "/api/UserExists?username=" + email).Result)["Role"]);
            Phone.Back();
            Phone.Back();
            // With working hours and a service, Close closes the profile alone.
            Send("POST", "/tables/Calendar", token, new { BusinessId = businessId, DayOfWeek = 1, StartTime = "09:00:00", EndTime = "13:00:00" });
            Send("POST", "/tables/Service", token, new { BusinessId = businessId, ServiceName = "Cut", Duration = 30, Capacity = 1 });
            Restart();
            Phone.Tap("More");
            Phone.Tap("Business profile");
            Assert.Contains("\"Bo Barber\"", Phone.WaitFor("1 Main St"));
            Phone.Tap("Close");
            Phone.WaitFor("| Business profile");
            Idle();
            // No crash may have been recorded during the whole flow.
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void ProfileWithoutAnOfficeSaysItIsManagedOnThePortal()
        {
            var email = NewEmail();
            AddUser(email, Pw, "customer");
            LogInPastTheWizard(email);
            Phone.Tap("More");
            Phone.Tap("Office on the portal");
            // A user with no office is told that the office is managed from the portal. After OK,
            // the More page is shown again.
            Phone.WaitFor("managed from the portal");
            Phone.Answer("OK");
            Assert.Contains("*More*", Phone.WaitFor("Office on the portal"));
        }

        [Fact]
        public void ServicesAreAddedEditedAndDeleted()
        {
            LogInAsBusiness(Office("business"), "Services");
            Phone.Tap("BtnAddService");
            Phone.Type("entryServiceName", "Haircut");
            // Duration is typed as hours and minutes. 0:45 must be stored as 45 minutes, capacity
            // as 2, and Red as #FF0000.
            Phone.Type("timepickerDuration", "0:45");
            Phone.Type("stepperCapacity", "2");
            Phone.Type("colorpicker", "Red");
            Phone.Tap("Save");
            Phone.WaitFor("[row] Haircut | 45");
            var row = Rows("Service")[0];
            Assert.Equal(new object[] { "Haircut", 45, 2, "#FF0000" }, new object[] { (string)row["ServiceName"], (int)row["Duration"], (int)row["Capacity"], (string)row["Color"] });
            Phone.Tap("Haircut");
            Phone.Type("entryServiceName", "Beard trim");
            Phone.Tap("Save");
            Phone.WaitFor("[row] Beard trim | 45");
            Phone.Tap("Beard trim");
            // Deleting asks for confirmation. After Yes, the list says there are no services and
            // the table holds no row for the office.
            Phone.Tap("Delete");
            Phone.Answer("Yes");
            Assert.DoesNotContain("Beard trim", Phone.WaitFor("no services"));
            Assert.Empty(Rows("Service"));
        }

        [Fact]
        public void PortalTenantOfficeWithItsServiceIsEnabledReadOnlyAndFoundByCustomers()
        {
            var email = NewEmail();
            var office = "Bo Barber " + email;
            AddUser(email, Pw, "business");
            token = Token(email, Pw);
            // The office, its hours and its Passport service come from the portal endpoint, called
            // without a token, which answers with the business id as a JSON string. The office
            // name includes the email, so the customer can tell this office apart from others.
            businessId = JsonConvert.DeserializeObject<string>(Send("POST", "/portal/offices", null, new
            {
                username = email, Businessname = office,
                Hours = new[] { new { DayOfWeek = 1, StartTime = "09:00", EndTime = "13:00" } },
                Services = new[] { new { ServiceName = "Passport", Duration = 30, Capacity = 1 } }
            }));
            StartAndLogIn(email, Pw, portal: true);
            Idle();
            // This office must be enabled right after the owner logs in through the portal,
            // without being registered in the app.
            Assert.False((bool)JObject.Parse(Send("GET", "/tables/Business/" + businessId, token))["IsDisabled"]);
            Phone.Tap("More");
            Phone.Tap("Services");
            Phone.Tap("Passport");
            // The service set up by the portal opens read-only, with its name entry disabled.
            Phone.WaitFor("[entry entryServiceName] \"Passport\" (disabled)");
            // The owner's phone is closed, the device wiped and a new process started, so the
            // customer logs in on a fresh app.
            Phone.Dispose();
            WipeDevice();
            NewProcess();
            var customer = NewEmail();
            AddUser(customer, Pw, "customer");
            Preferences.Set("AppIsPortalShowed", "true");
            StartAndLogIn(customer, Pw, portal: true);
            Idle();
            Phone.Tap("BtnAddAppointment");
            // The booking list must offer the portal office to the customer.
            Phone.WaitFor(office);
        }

        [Fact]
        public void WorkingHoursShowTheWeek()
        {
            // The office has hours on day 1, Monday, only.
            LogInAsBusiness(Office("business", (1, "09:00", "13:00")), "Working hours");
            var screen = Phone.WaitFor("[group] MONDAY");
            // Working hours are grouped by weekday. Monday's row shows 09:00 and 13:00, and a day
            // with no hours, such as Tuesday, shows Closed.
            Assert.Matches(@"\[group\] MONDAY\s+\[row\] [^\n]*09:00[^\n]*13:00", screen);
            Assert.Matches(@"\[group\] TUESDAY\s+\[row\] Closed", screen);
        }

        [Fact]
        public void CustomersAreListedFilteredAddedEditedAndDeleted()
        {
            LogInAsBusiness(Office("business"), "Customers");
            // Two customers are added through the New customer choice, one given an email and the
            // other a phone number.
            foreach (var customer in new[] { new[] { "Zoe Zed", "entryCustomerEmail", "zoe@x.example" }, new[] { "Yan Yu", "entryCustomerPhone", "3912345" } })
            {
                Phone.Tap("BtnAddEntity");
                Phone.Answer("New customer");
                Phone.Type("entryCustomerName", customer[0]);
                Phone.Type(customer[1], customer[2]);
                Phone.Tap("Save");
            }
            Assert.Contains("[row] Yan Yu", Phone.WaitFor("[row] Zoe Zed | zoe@x.example"));
            // Searching for 391 matches only Yan Yu, through the phone number 3912345; emptying
            // the search brings the full list back.
            Phone.Type("searchBar", "391");
            Assert.DoesNotContain("Zoe", Phone.WaitFor("[row] Yan Yu"));
            Phone.Type("searchBar", "");
            Phone.Tap("Zoe Zed");
            Phone.Type("entryCustomerName", "Zoe Zhang");
            Phone.Tap("Save");
            Phone.WaitFor("[row] Zoe Zhang | zoe@x.example");
            Phone.Tap("Zoe Zhang");
            Phone.Tap("Delete");
            Phone.Answer("Yes");
            Assert.DoesNotContain("Zoe", Phone.WaitFor("[row] Yan Yu"));
        }

        [Fact]
        public void CustomerIsImportedFromTheContacts()
        {
            LogInAsBusiness(Office("business"), "Customers");
            // Puts a contact on the phone before the import list is opened.
            Phone.Contact("Eve Evans", "eve@x.example", "555 1234");
            Phone.Tap("BtnAddEntity");
            Phone.Answer("Import from contacts");
            Phone.Tap("Eve Evans");
            // Picking the contact fills both the name and the phone entries of the form.
            var screen = Phone.WaitFor("[entry entryCustomerName] \"Eve Evans\"");
            Assert.Contains("[entry entryCustomerPhone] \"555 1234\"", screen);
            Phone.Tap("Save");
            Phone.WaitFor("[row] Eve Evans | eve@x.example");
        }

        [Fact]
        public void MessageTemplatesAreLoadedPickedSavedAndDeleted()
        {
            var email = Office("business");
            // A template saved for this office, which the popup must list.
            Send("POST", "/tables/BusinessSetting", token, new { BusinessId = businessId, Name = "CustomizedMessage", Value = "Bring the form" });
            // Opened over a modal page, which stays when the popup closes.
            LogInAsBusiness(email, "Working hours");
            // Pushes the message popup on the UI thread over the page in front.
            void Open() => Phone.Invoke(() => { Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(new SendMessagePopup()); });
            Open();
            Phone.WaitFor("[row] Bring the form");
            Phone.Tap("Bring the form");
            // Tapping a template copies its text into the editor.
            Assert.Contains("[editor EditorMessage] \"Bring the form\"", Phone.Screen());
            Phone.Type("EditorMessage", "Bring your card");
            Phone.Tap("Send and save");
            // Send and save keeps the new text in App.CustomizedMessage and closes the popup,
            // leaving the Working hours page in front.
            Assert.Equal("Bring your card", Phone.Invoke(() => App.CustomizedMessage));
            Assert.Contains("== Working hours ==", Phone.Screen());
            Open();
            Phone.WaitFor("[row] Bring your card");
            // A template is deleted and the popup is closed with Cancel. When the popup is opened
            // again, the old text must be gone and the new one still listed.
            Phone.Tap("BtnDeleteItem");
            Phone.Tap("Cancel");
            Open();
            Assert.DoesNotContain("Bring the form", Phone.WaitFor("[row] Bring your card"));
        }

        [Fact]
        public void ServiceAndCustomerFormsCheckTheirFields()
        {
            LogInAsBusiness(Office("business"), "Services");
            Phone.Tap("BtnAddService");
            Phone.Tap("Save");
            // Saving an empty service form is refused with an alert saying the name is required.
            Phone.WaitFor("name is required");
            Phone.Answer("OK");
            Phone.Tap("icon-E14C");
            Phone.Back();
            Phone.Tap("Customers");
            Phone.Tap("BtnAddEntity");
            Phone.Answer("New customer");
            Phone.Tap("Save");
            Phone.WaitFor("name is required");
            Phone.Answer("OK");
            Phone.Type("entryCustomerName", "Al");
            Phone.Type("entryCustomerEmail", "al@");
            Phone.Tap("Save");
            // An email with nothing after the @ is refused, and the alert does not clear the name
            // already typed.
            Phone.WaitFor("valid email");
            Phone.Answer("OK");
            Assert.Contains("[entry entryCustomerName] \"Al\"", Phone.Screen());
        }
    }
}

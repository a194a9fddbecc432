/*
 * Drives the app on a simulated phone against the test backend to check three things: the news
 * tab, registration of the push token, and the routing of incoming deep links. Each test creates a
 * fresh user and logs in. It then checks screen text, the URLs and share texts the app hands to
 * the system, and the rows the backend stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraZo.Models;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xunit;

namespace LorraZo.Tests
{
    public class NewsPushLinkTests : AppTest
    {
        [Fact]
        public void NewsTabSwitchesRefreshesAndOpensAnItem()
        {
            var email = NewEmail();
            AddUser(email, "Str0ng!pass");
            StartAndLogIn(email, "Str0ng!pass");
            Idle();
            Phone.Tap("News");
            Phone.WaitFor("Nuovi orari dello sportello anagrafe");
            Phone.Tap("Tab2");
            // After switching to the second tab, the screen must show that tab's item and must no
            // longer show the first tab's item.
            Assert.DoesNotContain("Nuovi orari", Phone.WaitFor("Consiglio comunale aperto"));
            Phone.Tap("Tab1");
            // The local news table is emptied on the UI thread. Leaving and returning then shows
            // the empty message, so the page lists local rows when it appears, and only the pull
            // fetches them from the backend again.
            Phone.Invoke(() => App.db.DeleteAll<NewsListTable>());
            Phone.Tap("Schedule");
            Idle();
            Phone.Tap("News");
            Phone.WaitFor("There is nothing to show yet.");
            Phone.Pull();
            Phone.WaitFor("Nuovi orari dello sportello anagrafe");
            Phone.Tap("Nuovi orari dello sportello anagrafe");
            Phone.WaitFor("Read more");
            Phone.Tap("Read more");
            Phone.Tap("sharebtn");
            var url = Backend + "/news/nuovi-orari-anagrafe";
            Assert.Contains(url, Launcher.Opened);
            Assert.Contains("Share | Nuovi orari dello sportello anagrafe | " + url, Share.Shared);
        }

        [Fact]
        public void PushTokenGoesToThePortalAndAPushRefreshesTheSchedule()
        {
            var email = NewEmail();
            var id = AddUser(email, "Str0ng!pass");
            var auth = Token(email, "Str0ng!pass");
            var member = PortalMember(email);
            // The customer row's Id is "c" plus the user id, and Appointment uses the same value
            // as CustomerId, so both appointments belong to this user.
            Send("POST", "/tables/Customer", auth, new { Id = "c" + id, UserId = id, BusinessId = "" });
            Send("POST", "/tables/Appointment", auth, Appointment(id, 9, "Anagrafe"));
            Phone.Start();
            // The push token is set before the login. It must then appear as the portal member's
            // DeviceId and, after the restart, on the User row.
            Phone.PushToken("t" + id);
            Phone.WaitFor("Log in");
            Phone.Type("emailEntry", email);
            Phone.Type("passwordEntry", "Str0ng!pass");
            Phone.Tap("btnLogin");
            Phone.WaitFor("Anagrafe [Comune]");
            Idle();
            Assert.Equal("t" + id, (string)Data()["members"][member]["DeviceId"]);
            Send("POST", "/tables/Appointment", auth, Appointment(id, 11, "Tributi"));
            Phone.Push(new Dictionary<string, object> { ["title"] = "Appointment" });
            Phone.WaitFor("Tributi [Comune]");
            Restart();
            Assert.Equal("t" + id, (string)JObject.Parse(Send("GET", "/tables/User/" + id, auth))["DeviceId"]);
        }

        [Fact]
        public void DeepLinksStartNothingKeepDlinkAndLaunchOtherPaths()
        {
            var email = NewEmail();
            var id = AddUser(email, "Str0ng!pass");
            StartAndLogIn(email, "Str0ng!pass");
            Idle();
            Phone.DeepLink("https://www.municipal-app.example/start/" + id);
            Phone.DeepLink("https://other.example/dlink/" + id);
            // Neither a start link on the app's host nor a dlink path on another host may set the
            // pending deep-link case.
            Assert.Equal("", Phone.Invoke(() => App.DeepLinkCase));
            Phone.DeepLink("https://www.municipal-app.example/news/" + id);
            // Only the news link reaches the launcher. Filtering on the user id ignores URLs
            // unrelated to this user.
            Assert.Equal(new[] { "https://www.municipal-app.example/news/" + id }, Launcher.Opened.Where(u => u.Contains(id)));
            Phone.DeepLink("https://www.municipal-app.example/dlink/" + id);
            Phone.Tap("News");
            Phone.Tap("Schedule");
            // The dlink case is kept until the schedule appears again, which then shows the
            // new-password page.
            Phone.WaitFor("New password");
        }

        static object Appointment(string id, int hour, string service) => new
        {
            CustomerId = "c" + id,
            ServiceName = service,
            BusinessName = "Comune",
            Color = "#1565C0",
            StartDate = DateTime.Today.AddHours(hour),
            EndDate = DateTime.Today.AddHours(hour).AddMinutes(30)
        };
    }
}

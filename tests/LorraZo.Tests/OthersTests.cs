/*
 * UI tests of the More menu for each role, the profile photo, profile edits made online and
 * offline, account deletion, the About pages and the portal connection. Each test creates its own
 * user through the backend and drives the simulated phone. It then checks screen text, preferences
 * read on the UI thread, the recorded launches and shares, and the backend rows. The helpers build
 * on each other: OpenSettings starts the app, logs in and closes the wizard, LogIn waits for the
 * tab bar, and Back and CloseWizard wait for idle before acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using DeviceStandIn;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace LorraZo.Tests
{
    public class OthersTests : AppTest
    {
        const string Pw = "Str0ng!pass";
        const string Site = "https://municipal-app.example/";

        /// <summary>
        /// Menu rows that open a page inside the app, each mapped to text that page must show;
        /// CheckMenu waits for that text and then goes back.
        /// </summary>
        static readonly Dictionary<string, string> Pages = new Dictionary<string, string>
        {
            ["Profile and settings"] = "[button] Log out",
            ["Office on the portal"] = "-- dialog: Attention --",
            ["Business profile"] = "[button] Close",
            ["Services"] = "== Services ==",
            ["Working hours"] = "== Working hours ==",
            ["Customers"] = "== Customers ==",
            ["Support"] = "[web] " + Site + "support",
            ["About"] = "Version: 1.0",
        };

        /// <summary>
        /// Menu rows that only hand something to the system, each mapped to the prefix that the
        /// joined launcher, browser and share records must start with. An empty value requires that
        /// nothing was opened at all.
        /// </summary>
        static readonly Dictionary<string, string> Actions = new Dictionary<string, string>
        {
            ["Print your poster"] = Site + "playbill/",
            ["Business edition"] = "", // nothing once the business is set up
            ["Share the app"] = "Share the app | Book your appointments",
            ["Share with your customers"] = "Share your business | Book your appointments",
            ["Rate us"] = "https://store.example/apps/lorrazo",
            ["Website"] = "https://www.municipal-app.example",
        };

        [Fact]
        public void EachRoleHasItsMenuAndEachEntryOpens()
        {
            string admin = NewEmail(), owner = NewEmail(), customer = NewEmail();
            AddUser(owner, Pw, "business");
            // The admin is given the office that PortalOffice creates for the owner. The admin's
            // expected menu is the management rows plus Share the app.
            AddUser(admin, Pw, "admin", PortalOffice(owner, "Menu shop"));
            AddUser(customer, Pw, "customer");
            var manage = new[] { "Profile and settings", "Business profile", "Services", "Working hours", "Customers", "Print your poster", "Business edition" };
            var general = new[] { "Rate us", "Website", "Support", "About" };
            Phone.Start();
            Phone.WaitFor("Log in");
            LogIn(admin);
            CheckMenu(manage.Append("Share the app").Concat(general));
            // Each CheckMenu ends with a logout, so every LogIn here starts from the login page.
            LogIn(owner);
            // The owner's first login shows a dialog asking to complete the setup, and it must be
            // dismissed before the menu can be reached.
            Phone.WaitFor("complete the setup");
            Phone.Answer("OK");
            CheckMenu(manage.Append("Share with your customers").Concat(general));
            LogIn(customer);
            CloseWizard();
            CheckMenu(new[] { "Profile and settings", "Office on the portal", "Share the app" }.Concat(general));
        }

        [Fact]
        public void PhotoIsTakenPickedCroppedRemovedShownUploadedThenLogOut()
        {
            var email = NewEmail();
            var id = AddUser(email, Pw, "admin");
            PortalMember(email);
            var photo = Path.Combine(Path.GetTempPath(), id + ".jpg");
            // The file's bytes are unique to this user, so the later download can be compared byte
            // for byte with it.
            File.WriteAllBytes(photo, Encoding.ASCII.GetBytes("jpeg " + id));
            StartAndLogIn(email, Pw);
            Idle();
            Phone.Tap("More");
            Phone.Tap("Profile and settings");
            Phone.Photo(photo);
            Phone.Tap("btnTakePhoto");
            Phone.Tap("btnDelete");
            // Deleting the taken photo hides the crop button and resets the stored path to the
            // default image name.
            Assert.DoesNotContain("btnCrop", Phone.Screen());
            Assert.Equal("siluette.png", Pref("UserProfileImgPath"));
            Phone.Photo(photo);
            Phone.Tap("btnChoosePhoto");
            Phone.Tap("btnCrop");
            var cropped = Pref("UserProfileImgPath");
            // The cropped image is saved under the picked file's name with another .jpg appended,
            // so <id>.jpg becomes <id>.jpg.jpg.
            Assert.EndsWith(id + ".jpg.jpg", cropped);
            Back();
            // After going back, the current page's profile image must point to the cropped file;
            // the value is read on the UI thread.
            Assert.Equal(cropped, Phone.Invoke(() => ((FileImageSource)Shell.Current.CurrentPage.FindByName<Image>("imgProfile").Source).File));
            Restart(); // the first start uploads the photo
            var url = Pref("UserProfileImgUri");
            Assert.Equal(File.ReadAllBytes(photo), new HttpClient().GetByteArrayAsync(url).Result);
            // The uploaded URL must also reach the backend data; this is polled for up to ten
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => Data().ToString().Contains(url), 10000));
            Phone.Tap("More");
            LogOut();
            Assert.Equal("", Pref("UserId"));
            // Logging out clears the user id preference and deletes the local sync database file.
            Assert.False(File.Exists(App.dbPathsync));
        }

        [Fact]
        public void ProfileEditsAreKeptAndSavedToTheUserAndItsCustomerRows()
        {
            var email = NewEmail();
            var id = AddUser(email, Pw, "customer");
            var token = Token(email, Pw);
            // A customer row exists before the edit, so the test can check that the new full name
            // is copied onto it.
            Send("POST", "/tables/Customer", token, new { Id = "c" + id, UserId = id, BusinessId = "", Firstname = "Ada" });
            OpenSettings(email);
            Phone.Tap("Personal details");
            Phone.Type("UserProfileTitle", "Ms");
            Phone.Type("UserProfileFirstName", "Bea");
            Phone.Type("UserProfileLastName", "Rossi");
            Phone.Type("UserProfileDateOfBirth", "1990-05-04");
            Phone.Type("UserProfileMobileNumber", "3331234567");
            Back();
            // Leaving the details page saves them. The User's Fullname becomes the first and last
            // names joined by a space, polled for up to ten seconds.
            Assert.True(SpinWait.SpinUntil(() => (string)JObject.Parse(Send("GET", "/tables/User/" + id, token))["Fullname"] == "Bea Rossi", 10000));
            Phone.Tap("Personal details");
            var details = Phone.Screen();
            // When reopened, the page shows the kept title in the picker's text, the date, and the
            // mobile number exactly as typed.
            Assert.Contains("] Ms {", details);
            Assert.Contains("1990-05-04", details);
            Assert.Contains("\"3331234567\"", details);
            Back();
            Back();
            Assert.Contains("Bea Rossi", Phone.WaitFor("== More =="));
            LogOut();
            // After logout, every Customer row of this user, including the one created above,
            // carries the new full name.
            var rows = JArray.Parse(Send("GET", "/tables/Customer?$filter=UserId eq '" + id + "'", token));
            Assert.Contains(rows, r => (string)r["Id"] == "c" + id);
            Assert.All(rows, r => Assert.Equal("Bea Rossi", (string)r["Fullname"]));
        }

        [Fact]
        public void ProfileEditedOfflineIsUploadedByTheNextStart()
        {
            var email = NewEmail();
            var id = AddUser(email, Pw, "customer");
            OpenSettings(email);
            Phone.Network(false);
            // The network is turned back on in finally, so a failing step cannot leave the phone
            // offline for the rest of the test.
            try
            {
                Phone.Tap("Personal details");
                Phone.Type("UserProfileFirstName", "Bea");
                Back();
                Phone.WaitFor("[button] Log out");
            }
            finally
            {
                Phone.Network(true);
            }
            Restart();
            // Only the first name was edited, so the uploaded Fullname keeps the last name given
            // by AddUser, and the preference keeps the offline edit.
            Assert.Equal("Bea Test", (string)JObject.Parse(Send("GET", "/tables/User/" + id, Token(email, Pw)))["Fullname"]);
            Assert.Equal("Bea", Pref("UserProfileFirstName"));
        }

        [Fact]
        public void DeletingTheAccountRemovesItsRowsAndTheDeviceData()
        {
            var email = NewEmail();
            var id = AddUser(email, Pw, "customer");
            var token = Token(email, Pw);
            Send("POST", "/tables/Customer", token, new { Id = "c" + id, UserId = id, BusinessId = "" });
            OpenSettings(email);
            Phone.Tap("Privacy");
            Phone.Tap("Delete my account");
            Phone.Answer("Yes");
            Phone.WaitFor("Your account has been deleted.");
            Phone.Answer("OK");
            Phone.WaitFor("Log in");
            // The existence check answers with a JSON null for the deleted email.
            Assert.Equal("null", Send("GET", "/api/UserExists?username=" + Uri.EscapeDataString(email), null));
            Assert.Empty(JArray.Parse(Send("GET", "/tables/Customer?$filter=UserId eq '" + id + "'", token)));
            Assert.Equal("", Pref("UserId"));
            Assert.False(File.Exists(App.dbPathsync));
        }

        [Fact]
        public void AboutOpensTermsPrivacyAndCredits()
        {
            var email = NewEmail();
            AddUser(email, Pw, "admin");
            StartAndLogIn(email, Pw);
            Idle();
            Phone.Tap("More");
            Phone.Tap("About");
            // Each cell must open its web page, and Back must return to the About page before the
            // next cell is tapped.
            foreach (var (cell, url) in new[] { ("Terms of Service", Site + "terms"), ("Privacy Policy", Backend + "/privacy_mobile"), ("Credits", Site + "credits") })
            {
                Phone.Tap(cell);
                Phone.WaitFor("[web] " + url);
                Back();
                Phone.WaitFor("Version: 1.0");
            }
        }

        [Fact]
        public void PortalSettingsDisconnectAndConnect()
        {
            var email = NewEmail();
            var id = AddUser(email, Pw, "admin");
            // The key is read from the User row on every call, because it is read again after the
            // member is set up a second time.
            string Key() => (string)JObject.Parse(Send("GET", "/tables/User/" + id, Token(email, Pw)))["MobileKey"];
            void OpenPortal()
            {
                Phone.Invoke(() => App.IsPortal = true);
                Phone.Tap("More");
                Phone.Tap("Profile and settings");
                Phone.Tap("Portal");
            }
            PortalMember(email);
            var key = Key();
            StartAndLogIn(email, Pw);
            Idle();
            OpenPortal();
            Assert.Contains(key, Phone.WaitFor("Your account is connected to the portal."));
            Phone.Tap("Disconnect");
            Phone.Answer("Yes");
            Assert.DoesNotContain(key, Phone.WaitFor("Your account is not connected to the portal."));
            Phone.Tap("Connect");
            // Connect hands the backend's login page to the launcher instead of connecting inside
            // the app.
            Assert.Equal(Backend + "/loginspid/", Launcher.Opened.Last());
            PortalMember(email);
            key = Key();
            // The member is set up again on the backend, and after a restart the portal page must
            // show the key read just before.
            Restart();
            OpenPortal();
            Assert.Contains(key, Phone.WaitFor("Your account is connected to the portal."));
        }

        void LogIn(string email)
        {
            Phone.Type("emailEntry", email);
            Phone.Type("passwordEntry", Pw);
            Phone.Tap("btnLogin");
            Phone.WaitFor("[tabs]");
        }

        void CloseWizard()
        {
            // The wizard is a carousel. Back closes it, and the test then waits for the schedule's
            // work to end.
            Phone.WaitFor("[carousel");
            Back();
            Idle();
        }

        // Back once the schedule's first start and syncs are over: meanwhile the schedule shows the wizard again on
        // appearing, and the back key goes to the sync's busy popup.
        void Back()
        {
            Idle();
            Phone.Back();
        }

        void OpenSettings(string customer)
        {
            Phone.Start();
            Phone.WaitFor("Log in");
            LogIn(customer);
            CloseWizard();
            Phone.Tap("More");
            Phone.Tap("Profile and settings");
        }

        void CheckMenu(IEnumerable<string> rows)
        {
            Phone.Tap("More");
            var screen = Phone.WaitFor("== More ==").Split('\n');
            // The menu rows are the screen lines starting with [row], and the label after "| " is
            // compared in order with the expected list. A missing, extra or reordered entry fails;
            // for example, "[row] ... | Services" yields "Services".
            Assert.Equal(rows, screen.Where(l => l.StartsWith("[row]")).Select(l => l.Substring(l.IndexOf("| ") + 2).Trim()));
            foreach (var row in rows)
            {
                // The recorders are cleared before each tap, so only what this row opened is
                // checked.
                Launcher.Opened.Clear();
                Browser.Opened.Clear();
                Share.Shared.Clear();
                Phone.Tap(row);
                if (Pages.TryGetValue(row, out var shows))
                {
                    Phone.WaitFor(shows);
                    Back();
                }
                else
                {
                    var opened = string.Join(" ", Launcher.Opened.Concat(Browser.Opened).Concat(Share.Shared));
                    // A row found in neither dictionary makes the Actions lookup throw.
                    Assert.True(Actions[row] == "" ? opened == "" : opened.StartsWith(Actions[row]), row + ": " + opened);
                }
                Phone.WaitFor("== More ==");
            }
            LogOut();
        }

        void LogOut()
        {
            Phone.Tap("Profile and settings");
            Phone.Tap("Log out");
            Phone.Answer("Yes");
            Phone.WaitFor("Log in");
        }

        /// <summary>
        /// Reads a preference on the UI thread, returning an empty string when the key is missing.
        /// </summary>
        string Pref(string key) => Phone.Invoke(() => Preferences.Get(key, ""));
    }
}

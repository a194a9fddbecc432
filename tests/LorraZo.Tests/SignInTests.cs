/*
 * Drives the app's sign-in screens end to end through the Phone inherited from AppTest: each test
 * seeds accounts with AddUser, starts the app, types into named entries, taps buttons and waits
 * for text on screen. Failure paths wait for an alert and answer OK through Fails, which leaves
 * the same page open for the next attempt. Several tests run one step inside ServerDown first and
 * expect a "went wrong" alert, then repeat it outside and expect success. Server state is read
 * back through Send and Data to check roles and reset codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceStandIn;
using Newtonsoft.Json.Linq;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xunit;

namespace LorraZo.Tests
{
    public class SignInTests : AppTest
    {
        /// <summary>
        /// Waiting for the sub-page's title before returning makes the steps that follow act on the
        /// opened page.
        /// </summary>
        void StartOn(string button, string title)
        {
            Phone.Start();
            Phone.WaitFor("Log in");
            Phone.Tap(button);
            Phone.WaitFor(title);
        }

        /// <summary>
        /// The outcome is left to the caller, which waits either for an alert or for "[tabs]".
        /// </summary>
        void LogIn(string email, string password)
        {
            Phone.Type("emailEntry", email);
            Phone.Type("passwordEntry", password);
            Phone.Tap("btnLogin");
        }

        /// <summary>
        /// Dismissing the alert with OK lets the page underneath be used again.
        /// </summary>
        void Fails(string message)
        {
            Phone.WaitFor(message);
            Phone.Answer("OK");
        }

        [Fact]
        public void EmailLogIn()
        {
            var email = NewEmail();
            AddUser(email, "Str0ng!pass");
            Phone.Start();
            Phone.WaitFor("Log in");
            // A wrong password must raise an alert and keep the user on the login page, where the
            // right one then reaches the tabs.
            LogIn(email, "Wr0ng!pass");
            Fails("Sign-in failed");
            LogIn(email, "Str0ng!pass");
            Phone.WaitFor("[tabs]");
        }

        [Fact]
        public void SignUp()
        {
            var email = NewEmail();
            StartOn("btnSignup", "Create an account");
            Phone.Type("emailEntry", email);
            Phone.Type("passwordEntry", "Str0ng!pass");
            Phone.Type("firstnameEntry", "Ada");
            ServerDown(() =>
            {
                Phone.Tap("btnSignup");
                Fails("went wrong");
            });
            Phone.Tap("btnSignup");
            Phone.WaitFor("[tabs]");
            Idle();
            // The server is asked about the new account, and its Role must be "customer".
            Assert.Equal("customer", (string)JObject.Parse(Send("GET", "/api/UserExists?username=" + Uri.EscapeDataString(email), null))["Role"]);
        }

        [Fact]
        public void SignUpChecks()
        {
            var taken = NewEmail();
            AddUser(taken, "Str0ng!pass");
            StartOn("btnSignup", "Create an account");
            // Each row breaks one rule and keeps the rest valid, so each message pins one check;
            // the last reuses an existing account's email. The page stays open across rows because
            // Fails only dismisses the alert.
            foreach (var (email, password, name, message) in new[] {
                ("ada@", "Str0ng!pass", "Ada", "valid email"),
                (NewEmail(), "Sh0rt!", "Ada", "longer than six"),
                (NewEmail(), "password1", "Ada", "too common"),
                (NewEmail(), "Str0ng!pass", "", "first name"),
                (taken, "Str0ng!pass", "Ada", "already exists") })
            {
                Phone.Type("emailEntry", email);
                Phone.Type("passwordEntry", password);
                Phone.Type("firstnameEntry", name);
                Phone.Tap("btnSignup");
                Fails(message);
            }
        }

        [Fact]
        public void ForgotPassword()
        {
            var email = NewEmail();
            var id = AddUser(email, "Str0ng!pass");
            StartOn("btnForgot", "Forgot password");
            // Prefixing "x" gives an address no account has, so "not found" is expected.
            Phone.Type("emailEntry", "x" + email);
            Phone.Tap("btnReset");
            Fails("not found");
            Phone.Type("emailEntry", email);
            ServerDown(() =>
            {
                Phone.Tap("btnReset");
                Fails("went wrong");
            });
            Phone.Tap("btnReset");
            Fails("sending you an email");
            Phone.WaitFor("[button] Log in");
            // The stored reset code must differ from the account id, which
            // ResetPasswordFromDeepLink relies on when it opens a link with the id.
            Assert.NotEqual(id, ResetCode(email));
        }

        // The code in the last reset email sent to that address.
        static string ResetCode(string email) => (string)Data()["messages"].Last(m => (string)m["email"] == email)["otp"];

        [Fact]
        public void ResetPasswordFromDeepLink()
        {
            var email = NewEmail();
            var id = AddUser(email, "Str0ng!pass");
            Send("GET", "/api/ResetPasswordMessage?email=" + Uri.EscapeDataString(email), null);
            Phone.Start();
            Phone.WaitFor("Log in");
            // The account's id is no reset code.
            Phone.DeepLink("https://municipal-app.example/dlink/" + id);
            Phone.WaitFor("Change password");
            Phone.Type("passwordEntry", "N3w!passw");
            ServerDown(() =>
            {
                Phone.Tap("btnChange");
                Fails("went wrong");
            });
            // With the server answering, the id-based link is still refused.
            Phone.Tap("btnChange");
            Fails("went wrong");
            // Back leaves the page before the link with the code from the last reset message is
            // opened.
            Phone.Back();
            Phone.DeepLink("https://municipal-app.example/dlink/" + ResetCode(email));
            Phone.WaitFor("Change password");
            Phone.Type("passwordEntry", "N3w!passw");
            Phone.Tap("btnChange");
            // Success also shows as an alert, answered before logging in with the new password.
            Fails("password has been changed");
            LogIn(email, "N3w!passw");
            Phone.WaitFor("[tabs]");
        }

        // A new account, then the same on a new phone; on the first, a server that doesn't answer is told first.
        void NewThenReturning(string button, Action<Phone, string> account)
        {
            // One id serves both phones, so the provider reports the same account twice.
            var id = Guid.NewGuid().ToString("N");
            var users = new List<string>();
            foreach (var phone in new[] { Phone, new Phone() })
            {
                // WipeDevice runs only before the second phone, never before the first.
                if (users.Count > 0)
                    WipeDevice();
                account(phone, id);
                phone.Start();
                phone.WaitFor("Log in");
                if (users.Count == 0)
                {
                    ServerDown(() =>
                    {
                        phone.Tap(button);
                        Fails("sign-in failed");
                    });
                    // After the failed attempt no popup may remain on the popup stack.
                    Assert.Equal(0, phone.Invoke(() => PopupNavigation.Instance.PopupStack.Count));
                }
                phone.Tap(button);
                phone.WaitFor("[tabs]");
                // The stored UserId is kept per phone; the final assert requires the returning
                // sign-in to reach the same user as the first.
                users.Add(phone.Invoke(() => Preferences.Get("UserId", "")));
                // Each phone is disposed after its run, the inherited one included.
                phone.Dispose();
            }
            Assert.Equal(users[0], users[1]);
        }

        // An account without a family name or a picture.
        [Fact]
        public void GoogleSignIn() => NewThenReturning("btnLoginGoogle", (phone, id) =>
            GoogleClientManager.NextAccount = new GoogleUser { Id = id, Email = id + "@gmail.example", Name = "Gina", GivenName = "Gina" });

        /// <summary>
        /// The same id drives a full name and an email built from it.
        /// </summary>
        [Fact]
        public void FacebookSignIn() => NewThenReturning("btnLoginFacebook", (phone, id) => phone.Facebook(id, id + "@fb.example", "Fabio Neri"));

        [Fact]
        public void ShowPasswordAndLegalPages()
        {
            Phone.Start();
            Phone.WaitFor("Log in");
            Phone.Type("passwordEntry", "Secr3t!x");
            Phone.Tap("lblShowPass");
            // The shown password appears quoted in the screen text; once hidden it must not appear
            // at all.
            Assert.Contains("\"Secr3t!x\"", Phone.Screen());
            Phone.Tap("lblShowPass");
            Assert.DoesNotContain("Secr3t!x", Phone.Screen());
            // The legal links are checked on the login page first, then on the sign-up page.
            foreach (var signUp in new[] { false, true })
            {
                if (signUp)
                {
                    Phone.Tap("btnSignup");
                    Phone.WaitFor("Create an account");
                }
                foreach (var legal in new[] { "Privacy Policy", "Terms of Service" })
                {
                    Phone.Tap(legal);
                    Phone.WaitFor("== " + legal + " ==");
                    Phone.Back();
                    // Back must return to the page that holds the link.
                    Phone.WaitFor("[link] " + legal);
                }
            }
        }
    }
}

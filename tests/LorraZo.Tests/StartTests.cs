/*
 * Checks what the app shows at start: the login page with its email entry on a first start, and
 * the tabs when an earlier run logged in.
 */
using Xunit;

namespace LorraZo.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstStartShowsTheLoginPage()
        {
            Phone.Start();
            Assert.Contains("[entry emailEntry]", Phone.WaitFor("Log in"));
        }

        [Fact]
        public void StoredSessionOpensTheShell()
        {
            var email = NewEmail();
            AddUser(email, "Str0ng!pass", "customer");
            StartAndLogIn(email, "Str0ng!pass");
            Idle();
            Phone.Dispose();
            // A new Phone, after the first is disposed, must open straight onto the tabs.
            using (var again = new DeviceStandIn.Phone())
            {
                again.Start();
                Assert.Contains("[tabs]", again.WaitFor("[tabs]"));
            }
        }
    }
}

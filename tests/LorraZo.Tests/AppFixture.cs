using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using DeviceStandIn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorraZo.Tests
{
    /// <summary>
    /// Each test starts the app on a wiped phone (one device folder per test process: the app's paths are static)
    /// against the backend and Azurite that stubs/servers.sh started.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static readonly string DeviceDir = Path.Combine(Path.GetTempPath(), "lorrazo-tests-" + Environment.ProcessId);
        protected static readonly string Backend = Environment.GetEnvironmentVariable("LORRAZO_BACKEND") ?? "http://127.0.0.1:5080";
        protected readonly Phone Phone = new Phone();

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("LORRAZO_DEVICE_DIR", DeviceDir);
            WipeDevice();
            // A phone start is a new process: the app's statics start as declared.
            App.FirstStart = true;
            App.IsBusinessRole = App.HasCalendar = App.HasService = App.PushRefreshSchedule = false;
        }

        /// <summary>
        /// A new phone, but for the app's database, which App.Database keeps open from phone to phone.
        /// </summary>
        protected static void WipeDevice()
        {
            Directory.CreateDirectory(Xamarin.Essentials.FileSystem.AppDataDirectory);
            foreach (var file in Directory.GetFiles(DeviceDir, "*", SearchOption.AllDirectories))
                if (!Path.GetFileName(file).StartsWith("LorraZo.db"))
                    File.Delete(file);
        }

        protected static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@mail.example";

        /// <summary>
        /// Adds an email account on the backend, as the sign-up page does, and returns its user id.
        /// </summary>
        protected static string AddUser(string email, string password, string role = "", string businessId = "", string firstName = "Ada")
        {
            var query = "businessid=" + businessId + "&username=" + Uri.EscapeDataString(email) + "&password=" + Uri.EscapeDataString(password)
                + "&provider=LorraZo&token=&role=" + role + "&firstname=" + firstName + "&lastname=Test&fullname=" + firstName
                + "%20Test&email=" + Uri.EscapeDataString(email) + "&phone=&address=&deviceid=&gender=&image=";
            using (var http = new HttpClient())
                return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(http.GetStringAsync(Backend + "/api/AddUser?" + query).Result);
        }

        /// <summary>
        /// A backend call as the signed-in user; returns the body.
        /// </summary>
        protected static string Send(string method, string path, string token, object body = null)
        {
            using (var http = new HttpClient())
            using (var request = new HttpRequestMessage(new HttpMethod(method), Backend + path))
            {
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                request.Headers.Add("X-ZUMO-AUTH", token ?? "");
                return http.SendAsync(request).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
            }
        }

        protected static string Token(string email, string password) =>
            (string)JObject.Parse(Send("POST", "/.auth/login/custom", null, new { username = email, password }))["authenticationToken"];

        /// <summary>
        /// The backend's data (stubs/.run/data.json, rewritten on each change).
        /// </summary>
        protected static JObject Data()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/.run/data.json")));
                }
                catch (Exception) when (i < 10)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Starts the app and signs in through the login page; returns when the shell shows.
        /// </summary>
        protected void StartAndLogIn(string email, string password)
        {
            Phone.Start();
            Phone.WaitFor("Log in");
            Phone.Type("emailEntry", email);
            Phone.Type("passwordEntry", password);
            Phone.Tap("btnLogin");
            Phone.WaitFor("[tabs]");
        }

        /// <summary>
        /// Waits until the first start's work is done and no popup (the sync's) shows, as a user does before going on:
        /// the back key would close the popup, and a phone stopped in the middle of a push pushes the same change again
        /// on its next start. The schedule syncs 100 ms after it appears, so the wait is made again after that.
        /// </summary>
        protected void Idle()
        {
            Func<bool> idle = () => Phone.Invoke(() => !App.FirstStart && PopupNavigation.Instance.PopupStack.Count == 0);
            Assert.True(SpinWait.SpinUntil(idle, 30000));
            Thread.Sleep(250);
            Assert.True(SpinWait.SpinUntil(idle, 30000));
        }

        public void Dispose() => Phone.Dispose();
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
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
            NewProcess();
        }

        // A phone start is a new process: the app's statics start as declared.
        protected static void NewProcess()
        {
            App.FirstStart = true;
            App.IsBusinessRole = App.HasCalendar = App.HasService = App.PushRefreshSchedule = false;
            App.PushNotificationKey = null;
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
        protected static string AddUser(string email, string password, string role = "", string businessId = "", string firstName = "Ada") =>
            JsonConvert.DeserializeObject<string>(Send("POST", "/api/AddUser", null, new
            {
                businessid = businessId, username = email, password, provider = "LorraZo", token = "", role, firstname = firstName,
                lastname = "Test", fullname = firstName + " Test", email, phone = "", address = "", deviceid = "", gender = "", image = ""
            }));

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

        /// <summary>
        /// The portal's part: an office it sets up for the user, with its weekly hours (day, "09:00", "13:00"), disabled
        /// until the owner registers it in the app; returns the office id.
        /// </summary>
        protected static string PortalOffice(string email, string name, params (int day, string start, string end)[] hours) =>
            JsonConvert.DeserializeObject<string>(Send("POST", "/portal/offices", null, new
            {
                username = email, Businessname = name, Address = "1 Main St", Phone = "555", Email = "office@x.example",
                Hours = hours.Select(h => new { DayOfWeek = h.day, StartTime = h.start, EndTime = h.end })
            }));

        /// <summary>
        /// What the portal's sign-in writes on the user's row: MemberId (returned), MobileKey and FiscalCode.
        /// </summary>
        protected static string PortalMember(string email) =>
            JsonConvert.DeserializeObject<string>(Send("POST", "/portal/members", null, new { username = email, FiscalCode = "RSSMRA80A01H501U" }));

        /// <summary>
        /// The owner's first start registers the office the portal set up (with its hours and a service); then the
        /// phone is wiped for the next user.
        /// </summary>
        protected void OwnerRegistersTheOffice(string email, string password, string officeId)
        {
            StartAndLogIn(email, password);
            Idle();
            Assert.True(SpinWait.SpinUntil(() => !(bool)JObject.Parse(Send("GET", "/tables/Business/" + officeId, Token(email, password)))["IsDisabled"], 10000));
            Phone.Dispose();
            WipeDevice();
            NewProcess();
        }

        /// <summary>
        /// The app is closed and started again on the same phone (a new process); returns when the first start's work
        /// is done.
        /// </summary>
        protected void Restart()
        {
            Phone.Dispose();
            NewProcess();
            Phone.Start();
            Phone.WaitFor("[tabs]");
            Idle();
        }

        /// <summary>
        /// Runs <paramref name="steps"/> with the app's server not answering (its address moved to a free port of this
        /// machine), then points the app at the server again.
        /// </summary>
        protected void ServerDown(Action steps)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = Phone.Invoke(() => App.ApplicationURLTenant);
            Phone.Invoke(() => App.ApplicationURLTenant = "http://" + IPAddress.Loopback + ":" + ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            steps();
            Phone.Invoke(() => App.ApplicationURLTenant = url);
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
        /// Starts the app (with <paramref name="portal"/>, as a portal tenant) and signs in through the login page;
        /// returns when the shell shows.
        /// </summary>
        protected void StartAndLogIn(string email, string password, bool portal = false)
        {
            Phone.Start();
            Phone.WaitFor("Log in");
            if (portal)
                Phone.Invoke(() => App.IsPortal = true);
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

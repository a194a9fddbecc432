// Stand-in for the Microsoft.AppCenter packages (not served here): only the members LorraZo calls;
// events and errors go to the log instead of the App Center service.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine("[appcenter] start " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Console.WriteLine("[analytics] " + name + AppCenter.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.WriteLine("[crashes] " + exception.GetType().Name + ": " + exception.Message + AppCenter.Format(properties));
        }
    }
}

// Stand-in for Xamarin.Essentials Launcher, Browser and Share: the phone would hand these to another app;
// here each is recorded for the device stand-in and written to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(Uri uri)
        {
            Opened.Add(uri.ToString());
            Console.WriteLine("[launcher] " + uri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public static class Browser
    {
        public static List<string> Opened { get; } = new List<string>();

        /// <summary>
        /// launchMode is ignored here, while in Xamarin.Essentials it chooses how the browser is
        /// shown.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Opened.Add(uri);
            Console.WriteLine("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Subject { get; set; }

        public string Text { get; set; }

        public string Uri { get; set; }
    }

    public static class Share
    {
        public static List<string> Shared { get; } = new List<string>();

        public static Task RequestAsync(ShareTextRequest request)
        {
            var shared = string.Join(" | ", new[] { request.Title, request.Subject, request.Text, request.Uri }.Where(s => !string.IsNullOrEmpty(s)));
            Shared.Add(shared);
            Console.WriteLine("[share] " + shared);
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}

// Stand-in for Android.App (the phone's activity and application, not available off Android): only the members LorraZo calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// The application context: one per process, sharing its resources and assets with the activities.
        /// </summary>
        public static Context Context { get; } = new Context();
    }

    public class Activity : Context
    {
        public Activity()
        {
            Window = new Window(this);
        }

        internal readonly List<AlertDialog> dialogs = new List<AlertDialog>();

        public Window Window { get; }

        /// <summary>
        /// Readout: the dialogs open over this activity, oldest first.
        /// </summary>
        public IReadOnlyList<AlertDialog> Dialogs => dialogs;

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            IsFinishing = true;
        }

        // Device hooks: the system drives the activity's lifecycle through these, as Android does.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();
    }

    /// <summary>
    /// A dialog over an activity (see Activity.Dialogs). Device hook: Answer taps one of Buttons or, for a dialog
    /// with an input (HasInput), sends the typed text.
    /// </summary>
    public class AlertDialog
    {
        readonly Activity activity;
        readonly List<string> buttons;
        readonly Action<string> answered;

        public AlertDialog(Context context, string title, string message, IList<string> buttons, bool hasInput, Action<string> answered)
        {
            activity = (Activity)context;
            Title = title;
            Message = message;
            this.buttons = new List<string>(buttons);
            HasInput = hasInput;
            this.answered = answered;
        }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons => buttons;

        public bool HasInput { get; }

        public void Show() => activity.dialogs.Add(this);

        public void Answer(string text)
        {
            if (!HasInput && !buttons.Contains(text))
                throw new ArgumentException($"The dialog has no button \"{text}\".");
            activity.dialogs.Remove(this);
            answered(text);
        }
    }
}

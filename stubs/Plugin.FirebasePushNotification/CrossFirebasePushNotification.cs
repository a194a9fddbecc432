// Stand-in for the Plugin.FirebasePushNotification package (not served here): only the events LorraZo handles;
// the device stand-in raises them through the Raise* methods.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationManager
    {
        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        // Device hooks.
        public void RaiseTokenRefresh(string token) =>
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));

        public void RaiseNotificationReceived(IDictionary<string, object> data) =>
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));

        public void RaiseNotificationOpened(IDictionary<string, object> data) =>
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
    }

    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationManager Current { get; } = new FirebasePushNotificationManager();
    }
}

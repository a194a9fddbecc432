// Stand-in for the Plugin.GoogleClient package (not served here): only the members LorraZo calls;
// the device stand-in answers the sign-in with GoogleClientManager.NextAccount.
using System;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    /// <summary>
    /// Imitates the Google sign-in plugin: LoginAsync reads the static NextAccount and raises
    /// OnLogin as Canceled when it is null, else as Completed.
    /// </summary>
    public class GoogleUser
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string GivenName { get; set; }

        public string FamilyName { get; set; }

        public string Email { get; set; }

        public Uri Picture { get; set; }
    }
}

namespace Plugin.GoogleClient
{
    public enum GoogleActionStatus
    {
        Canceled,
        Unauthorized,
        Completed,
        Error
    }

    public class GoogleClientResultEventArgs<T> : EventArgs
    {
        public GoogleClientResultEventArgs(T data, GoogleActionStatus status)
        {
            Data = data;
            Status = status;
        }

        public T Data { get; }

        public GoogleActionStatus Status { get; }
    }

    public interface IGoogleClientManager
    {
        string AccessToken { get; }

        event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

        Task LoginAsync();

        void Logout();
    }

    public class GoogleClientManager : IGoogleClientManager
    {
        // Device hook: the account the user picks; null when the user cancels.
        public static GoogleUser NextAccount { get; set; }

        public string AccessToken { get; private set; }

        public event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

        public Task LoginAsync()
        {
            var account = NextAccount;
            if (account == null)
            {
                OnLogin?.Invoke(this, new GoogleClientResultEventArgs<GoogleUser>(null, GoogleActionStatus.Canceled));
            }
            else
            {
                // The token is a fresh random string, not a Google access token as the plugin
                // gives.
                AccessToken = Guid.NewGuid().ToString("N");
                OnLogin?.Invoke(this, new GoogleClientResultEventArgs<GoogleUser>(account, GoogleActionStatus.Completed));
            }
            return Task.CompletedTask;
        }

        public void Logout() => AccessToken = null;
    }

    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new GoogleClientManager();
    }
}

// Stand-in for the Plugin.FacebookClient package (not served here): a sign-in that mirrors Plugin.GoogleClient's;
// the device stand-in answers it with FacebookClientManager.NextAccount.
using System;
using System.Threading.Tasks;

namespace Plugin.FacebookClient
{
    public enum FacebookActionStatus
    {
        Canceled,
        Completed
    }

    public class FacebookUser
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public Uri Picture { get; set; }
    }

    public class FacebookResponse<T>
    {
        public FacebookResponse(FacebookActionStatus status, T data)
        {
            Status = status;
            Data = data;
        }

        public FacebookActionStatus Status { get; }

        public T Data { get; }
    }

    public class FacebookClientManager
    {
        // Device hook: the account the user signs in with; null when the user cancels.
        public static FacebookUser NextAccount { get; set; }

        public Task<FacebookResponse<FacebookUser>> LoginAsync()
        {
            var account = NextAccount;
            return Task.FromResult(account == null
                ? new FacebookResponse<FacebookUser>(FacebookActionStatus.Canceled, null)
                : new FacebookResponse<FacebookUser>(FacebookActionStatus.Completed, account));
        }
    }

    public static class CrossFacebookClient
    {
        public static FacebookClientManager Current { get; } = new FacebookClientManager();
    }
}

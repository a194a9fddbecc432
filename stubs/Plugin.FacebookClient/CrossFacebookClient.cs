// Stand-in for the Plugin.FacebookClient package (not served here): only the members LorraZo calls. The user's
// profile is the device's: the device stand-in sets FacebookClientManager.NextAccount.
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Plugin.FacebookClient
{
    public enum FacebookPermissionType
    {
        Read,
        Publish
    }

    public enum FacebookActionStatus
    {
        Canceled,
        Unauthorized,
        Completed,
        Error
    }

    public class FacebookResponse<T>
    {
        public FacebookResponse(T data, FacebookActionStatus status, string msg = "")
        {
            Data = data;
            Status = status;
            Message = msg;
        }

        public T Data { get; set; }

        public FacebookActionStatus Status { get; set; }

        public string Message { get; set; }
    }

    public interface IFacebookClient
    {
        Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read);
    }

    public class FacebookClientManager : IFacebookClient
    {
        // Device hook: the profile of the account the user signs in with, as the Graph API names its fields
        // (id, name, first_name, last_name, email, picture.data.url); null when the user cancels.
        public static JObject NextAccount { get; set; }

        // Signs in, then answers the requested fields of the profile as JSON; the email only with its permission.
        public Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read)
        {
            var account = NextAccount;
            if (account == null)
            {
                return Task.FromResult(new FacebookResponse<string>(null, FacebookActionStatus.Canceled));
            }
            var data = new JObject();
            foreach (var field in fields.Where(f => account[f] != null && (f != "email" || permissions.Contains("email"))))
            {
                data[field] = account[field].DeepClone();
            }
            return Task.FromResult(new FacebookResponse<string>(data.ToString(), FacebookActionStatus.Completed));
        }
    }

    public class CrossFacebookClient
    {
        public static IFacebookClient Current { get; } = new FacebookClientManager();
    }
}

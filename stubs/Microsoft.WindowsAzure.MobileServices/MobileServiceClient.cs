// Stand-in for the Microsoft.Azure.Mobile.Client package (not served here): only the members LorraZo calls.
// Talks HTTP to the app's server: custom login, custom APIs, tables; the auth token travels as X-ZUMO-AUTH.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// Sends every call as an HTTP request against the app's base URI and returns the parsed JSON
    /// reply. When a user is signed in, the request carries that user's token as X-ZUMO-AUTH;
    /// LoginAsync stores that user for later requests. The tables and the sync context reuse
    /// SendAsync. A non-success status throws MobileServiceInvalidOperationException, which carries
    /// the request and response.
    /// </summary>
    public class MobileServiceClient
    {
        static readonly HttpClient Http = new HttpClient();
        readonly Uri baseUri;

        public MobileServiceClient(string mobileAppUri)
        {
            baseUri = new Uri(mobileAppUri.TrimEnd('/') + "/");
            Context = new MobileServiceSyncContext(this);
        }

        public MobileServiceUser CurrentUser { get; set; }

        public IMobileServiceSyncContext SyncContext => Context;

        internal MobileServiceSyncContext Context { get; }

        // POST /.auth/login/{provider} with the provider's token (for "custom": username and password).
        public async Task<MobileServiceUser> LoginAsync(string provider, JObject token)
        {
            var result = await SendAsync(HttpMethod.Post, ".auth/login/" + provider, token);
            CurrentUser = new MobileServiceUser((string)result["user"]["userId"])
            {
                MobileServiceAuthenticationToken = (string)result["authenticationToken"]
            };
            return CurrentUser;
        }

        public Task LogoutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }

        public Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters)
        {
            return InvokeApiAsync<object, T>(apiName, null, method, parameters);
        }

        // body: sent as JSON in the request's content.
        public async Task<U> InvokeApiAsync<T, U>(string apiName, T body, HttpMethod method, IDictionary<string, string> parameters)
        {
            var query = parameters == null ? "" : string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            var result = await SendAsync(method, "api/" + apiName + (query == "" ? "" : "?" + query), body == null ? null : JToken.FromObject(body));
            return result == null ? default(U) : result.ToObject<U>();
        }

        /// <summary>
        /// The table name is always typeof(T).Name, while the package also honours attributes such
        /// as DataTable that rename a table.
        /// </summary>
        public IMobileServiceTable<T> GetTable<T>() => new MobileServiceTable<T>(this);

        public IMobileServiceSyncTable<T> GetSyncTable<T>() => new MobileServiceSyncTable<T>(this);

        internal async Task<JToken> SendAsync(HttpMethod method, string path, JToken body)
        {
            var request = new HttpRequestMessage(method, new Uri(baseUri, path));
            if (CurrentUser != null)
            {
                request.Headers.Add("X-ZUMO-AUTH", CurrentUser.MobileServiceAuthenticationToken);
            }
            if (body != null)
            {
                request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            }
            var response = await Http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new MobileServiceInvalidOperationException(
                    "The request could not be completed. (" + response.ReasonPhrase + ") " + text, request, response);
            }
            return text == "" ? null : JToken.Parse(text);
        }

        // An OData query as the app writes it ("$filter=BusinessId eq 'x'"), made into the URL's query string.
        internal static string QueryString(string query) => string.IsNullOrEmpty(query) ? "" :
            "?" + string.Join("&", query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => Uri.EscapeDataString(p[0]) + (p.Length > 1 ? "=" + Uri.EscapeDataString(p[1]) : "")));

        internal static string IdOf(JObject item) => (string)item.GetValue("Id", StringComparison.OrdinalIgnoreCase);
    }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }

        public string MobileServiceAuthenticationToken { get; set; }
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpRequestMessage request, HttpResponseMessage response)
            : base(message)
        {
            Request = request;
            Response = response;
        }

        public HttpRequestMessage Request { get; }

        public HttpResponseMessage Response { get; }
    }
}

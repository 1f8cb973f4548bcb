/*
 * Wraps the app's HTTP calls to the web API: a login form post, two GETs and a JSON PUT that carry
 * the token. All of them go through Send, which adds the bearer header when a token is given and
 * parses the reply body as a JSON object.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdaZa
{
    public class DataService
    {
        /// <summary>
        /// Shared by every call and given no base address, so each url must be absolute; a relative
        /// one makes SendAsync throw InvalidOperationException.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        public static Task<dynamic> getDataFromService(string url, string username, string pw) => Send(HttpMethod.Post, url, null,
            new FormUrlEncodedContent(new Dictionary<string, string> { { "grant_type", "password" }, { "username", username }, { "password", pw } }));

        public static Task<dynamic> getDUDataFromService(string url, string token) => Send(HttpMethod.Get, url, token, null);

        public static Task<dynamic> getAccountsDataFromService(string url, string token) => Send(HttpMethod.Get, url, token, null);

        public static Task<dynamic> putDUDataToService(string url, string token, JObject json) =>
            Send(HttpMethod.Put, url, token, new StringContent(json.ToString(), Encoding.UTF8, "application/json"));

        static async Task<dynamic> Send(HttpMethod method, string url, string token, HttpContent content)   // the reply whatever its status; null when unreachable or not JSON
        {
            var request = new HttpRequestMessage(method, url) { Content = content };
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            try
            {
                var response = await client.SendAsync(request).ConfigureAwait(false);
                // Error replies are parsed too. A body that is empty or is not a JSON object, such
                // as an array, throws JsonReaderException and so gives null.
                return JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonReaderException)
            {
                // Failures outside these three reach the caller, such as UriFormatException for a
                // malformed url when the request is built.
                return null;
            }
        }
    }
}

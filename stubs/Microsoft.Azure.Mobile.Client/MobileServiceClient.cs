// Stand-in for the Azure Mobile client (Microsoft.WindowsAzure.MobileServices): only the custom sign-in,
// posted to the app's own `.auth/login/custom` endpoint.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceUser
    {
        public MobileServiceUser(string userId) => UserId = userId;
        public string UserId { get; }
    }

    public class MobileServiceClient
    {
        static readonly HttpClient http = new HttpClient();
        readonly Uri baseAddress;

        public MobileServiceClient(string mobileAppUri) => baseAddress = new Uri(mobileAppUri);

        public async Task<MobileServiceUser> LoginAsync(string provider, JObject token)
        {
            var content = new StringContent(token.ToString(), Encoding.UTF8, "application/json");
            using (var response = await http.PostAsync(new Uri(baseAddress, ".auth/login/" + provider), content))
            {
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new InvalidOperationException("Login failed: " + (int)response.StatusCode + " " + body);
                var answer = JObject.Parse(body);
                // Keeps only the userId; the reply's authenticationToken is dropped and no
                // CurrentUser is set, whereas the Azure Mobile client's LoginAsync stores both.
                return new MobileServiceUser((string)answer["user"]?["userId"]);
            }
        }
    }
}

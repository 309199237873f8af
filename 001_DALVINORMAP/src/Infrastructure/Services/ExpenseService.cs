using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace DALVINOR.MAP.Infrastructure.Services
{
    /// <summary>
    /// The expense services (https://mobile.example/DALVINOR.MAP.ExpenseServices), under the
    /// member-site session and the expense token.
    /// </summary>
    public partial class ExpenseService : BaseService
    {
        /// <summary>
        /// The beta testing system's answer for this member and code: 0 no access, 1 activated,
        /// 2 wrong user or code, 3 access expired, 4 app not registered; -1 when it could not be asked.
        /// </summary>
        public async Task<int> VerifyBetaTest(string appName, string activationCode, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!await EnsureDalvinorAuthenticationAsync())
                {
                    return -1;
                }

                if (App.ExpenseToken.IsAuthTokenInvalid() && await GetAuthTokenAsync(AuthTokenType.ExpenseToken, cancellationToken) != null)
                {
                    return -1;
                }

                var content = new StringContent(JsonConvert.SerializeObject(new { AppName = appName, ActivationCode = activationCode }), Encoding.UTF8, "application/json");
                using (var request = new HttpRequestMessage(HttpMethod.Post, "https://mobile.example/DALVINOR.MAP.ExpenseServices/api/BetaTest/Verify") { Content = content })
                using (var client = CreateHttpClient(App.CookieContainer))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(App.ExpenseToken.TokenType, App.ExpenseToken.AccessToken);
                    using (var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            return -1;
                        }

                        return JsonConvert.DeserializeObject<int>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return -1;
            }
        }
    }
}

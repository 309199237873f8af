using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace DALVINOR.MAP.Infrastructure.Services
{
    /// <summary>
    /// The expense services (https://mobile.crewunion.example/DALVINOR.MAP.ExpenseServices), under the
    /// member-site session and the expense token.
    /// </summary>
    public partial class ExpenseService : BaseService, IExpenseService
    {
        private const string ExpenseServicesUrl = "https://mobile.crewunion.example/DALVINOR.MAP.ExpenseServices";

        public Task<ServiceResult> GetExpensesByCriteriaAsync(ExpenseCriteria criteria, CancellationToken cancellationToken)
        {
            return RequestAsync(HttpMethod.Post, "/api/ExpenseClaims/Criteria", criteria, true, "Expense Claims", cancellationToken);
        }

        public Task<ServiceResult> GetExpenseFilesAsync(ExpenseFileRequestDto imageRequest, CancellationToken cancellationToken)
        {
            return RequestAsync(HttpMethod.Post, "/api/ExpenseFiles", imageRequest, true, "Expense Files", cancellationToken);
        }

        public Task<ServiceResult> GetUpdatedHistoricalExpensesAsync(IEnumerable<HistoricalClaimUpdatedCheck> claimInfoToCheck, CancellationToken cancellationToken)
        {
            return RequestAsync(HttpMethod.Post, "/api/ExpenseClaims/UpdatedCheck", claimInfoToCheck, true, "Expense Claim updates", cancellationToken);
        }

        public Task<ServiceResult> SubmitExpenseClaimAsync(bool readResponseContent, ExpenseClaimDto fullClaim, CancellationToken cancellationToken)
        {
            return SendExpenseClaimAsync(readResponseContent, fullClaim, cancellationToken);
        }

        public Task<ServiceResult> SendExpenseClaimAsync(bool readResponseContent, ExpenseClaimDto fullClaim, CancellationToken cancellationToken)
        {
            return RequestAsync(HttpMethod.Post, "/api/ExpenseClaims", fullClaim, readResponseContent, "Expense Claim submission", cancellationToken);
        }

        public async Task<DALVINOR.MAP.Data.Models.DynamicPropertyResponse> GetDynamicPropertiesAsync(CancellationToken cancellationToken)
        {
            var result = await RequestAsync(HttpMethod.Get, "/api/DynamicProperty", null, true, "Dynamic Properties", cancellationToken).ConfigureAwait(false);
            if (!result.Result || string.IsNullOrEmpty(result.JsonResponse))
            {
                return new DALVINOR.MAP.Data.Models.DynamicPropertyResponse { StatusCode = 20, StatusMessage = result.ValidationErrors };
            }

            // The same answer carries the expense limits and rates, kept for GetEffectiveDynamicPropertySet.
            var expenseProperties = JsonConvert.DeserializeAnonymousType(result.JsonResponse, new { StatusCode = 0, ObjectList = new List<DALVINOR.MAP.Framework.DynamicProperty>() });
            if (expenseProperties?.StatusCode == 10 && expenseProperties.ObjectList != null)
            {
                App.ExpenseDynamicProperties = expenseProperties.ObjectList;
            }

            return JsonConvert.DeserializeObject<DALVINOR.MAP.Data.Models.DynamicPropertyResponse>(result.JsonResponse);
        }

        public async Task<RequiredAppUpdateVersionResponse> GetRequiredAppUpdateVersionAsync(CancellationToken cancellationToken)
        {
            var result = await RequestAsync(HttpMethod.Get, $"/api/RequiredAppUpdateVersion/Platform/{(App.IsAndroid ? "Android" : "Apple")}", null, true, "Required App Version", cancellationToken).ConfigureAwait(false);
            return !result.Result || string.IsNullOrEmpty(result.JsonResponse)
                ? new RequiredAppUpdateVersionResponse { StatusCode = 0, StatusMessage = result.ValidationErrors }
                : JsonConvert.DeserializeObject<RequiredAppUpdateVersionResponse>(result.JsonResponse);
        }

        public Task<ServiceResult> PrevalidateDeaClaimAsync(DailyAllowanceExpenseDto dea, CancellationToken cancellationToken)
        {
            return RequestAsync(HttpMethod.Post, "/api/DailyAllowance/Prevalidate", dea, true, "DEA Claim pre-validation", cancellationToken);
        }

        public Task<ServiceResult> AutoRejectClaimAsync(ExpenseClaim claim, CancellationToken cancellationToken)
        {
            return RequestAsync(HttpMethod.Put, "/api/ExpenseClaims/AutoReject", claim, true, "Expense Claim update", cancellationToken);
        }

        public Task<ServiceResult> DeleteExpenseClaimDraftAsync(string guid, CancellationToken cancellationToken)
        {
            return RequestAsync(HttpMethod.Delete, "/api/ExpenseClaims/Draft/" + guid, null, false, "Expense Claim draft deletion", cancellationToken);
        }

        /// <summary>
        /// Sends the request under the member-site session and the expense token, signing in again
        /// and fetching a new token on a 401, at most four passes.
        /// </summary>
        private async Task<ServiceResult> RequestAsync(HttpMethod method, string path, object body, bool readResponseContent, string itemName, CancellationToken cancellationToken)
        {
            if (!App.IsConnected)
            {
                return ErrorExtensions.MakeFalseServiceResult("Unable to contact server due to detected network connectivity issues.", false);
            }

            var needsAuth = true;
            string errorMessage = null;
            try
            {
                for (var i = 0; i < 4; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (needsAuth)
                    {
                        if (!await EnsureDalvinorAuthenticationAsync().ConfigureAwait(false))
                        {
                            errorMessage = "DALVINOR Authentication failed.";
                            continue;
                        }

                        needsAuth = false;
                    }

                    if (App.ExpenseToken.IsAuthTokenInvalid())
                    {
                        var tokenError = await GetAuthTokenAsync(AuthTokenType.ExpenseToken, cancellationToken).ConfigureAwait(false);
                        if (tokenError != null)
                        {
                            errorMessage = tokenError;
                            needsAuth = true;
                            continue;
                        }
                    }

                    using (var request = new HttpRequestMessage(method, ExpenseServicesUrl + path))
                    using (var client = CreateHttpClient(App.CookieContainer))
                    {
                        if (body != null)
                        {
                            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                        }

                        request.Headers.Authorization = new AuthenticationHeaderValue(string.IsNullOrEmpty(App.ExpenseToken.TokenType) ? "bearer" : App.ExpenseToken.TokenType, App.ExpenseToken.AccessToken);
                        using (var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false))
                        {
                            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                errorMessage = $"The {itemName} request was not authorized.";
                                App.ExpenseToken = null;
                                needsAuth = true;
                                continue;
                            }

                            if (!response.IsSuccessStatusCode)
                            {
                                return ErrorExtensions.MakeFalseServiceResult($"The {itemName} request failed, server response: {(string.IsNullOrEmpty(content) ? response.StatusCode.ToString() : content)}. {ConstantMessages.TryAgainContactItHelpDesk}", false);
                            }

                            return new ServiceResult { Result = true, JsonResponse = readResponseContent ? content : null };
                        }
                    }
                }

                return ErrorExtensions.MakeFalseServiceResult(errorMessage, false);
            }
            catch (OperationCanceledException)
            {
                return ErrorExtensions.MakeFalseServiceResult($"The {itemName} request was canceled or timed out.", true);
            }
            catch (Exception ex)
            {
                return ErrorExtensions.MakeFalseServiceResult(ex.GetInnerExceptionsForDebugOrQa($"An error has been thrown while trying to make the {itemName} request.", ConstantMessages.TryAgainContactItHelpDesk), false);
            }
        }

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
                using (var request = new HttpRequestMessage(HttpMethod.Post, "https://mobile.crewunion.example/DALVINOR.MAP.ExpenseServices/api/BetaTest/Verify") { Content = content })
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

/*
 * Fetches and updates server items chosen by ServiceResult.DynamicEnum, reporting every network or
 * server outcome as a ServiceResult instead of throwing. GetDynamicItemAsync and
 * PutDynamicItemAsync map the enum value to a display name, URL and, for reads, an HTTP method,
 * then hand off to GetDynamicResponseAsync or PutDynamicResponseAsync and turn cancellation and
 * other exceptions into failed results. Both response methods run a loop of at most four attempts:
 * authenticate when flagged, fetch an expense token when App.ExpenseToken is invalid, send the
 * request, and on 401 flag re-authentication and try again. They share state through App:
 * IsConnected, CookieContainer, ExpenseToken and the account repository.
 */
namespace DALVINOR.MAP.Infrastructure.Services
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    using DALVINOR.MAP.Data.Models;
    using DALVINOR.MAP.Data.Models.ExpenseModels;
    using DALVINOR.MAP.Interfaces.Service_Interfaces;

    using Newtonsoft.Json;

    /// <summary>
    /// Class DynamicService.
    /// Implements the <see cref="BaseService" />
    /// Implements the <see cref="DALVINOR.MAP.Interfaces.Service_Interfaces.IDynamicService" />
    /// </summary>
    /// <seealso cref="BaseService" />
    /// <seealso cref="DALVINOR.MAP.Interfaces.Service_Interfaces.IDynamicService" />
    public class DynamicService : BaseService, IDynamicService
    {
        #region "Constructor/Destructor"
        // Default constructor
        #endregion
        #region "Public Services"
        /// <summary>
        /// Gets a Dynamic Item asynchronously using the Enum to decide which endpoint to hit.
        /// </summary>
        /// <param name="dynamicType">The type of endpoint to hit.</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <param name="urlParams">Any parameters to be pasesd in to the URL</param>
        /// <returns>Task&lt;ServiceResult&gt;.</returns>
        /// <exception cref="ArgumentOutOfRangeException">dynamicType - In DynamicService.GetDynamicItemAsync() - The ServiceResult
        ///     instance being passed in must contain a valid ServiceResult.DynamicEnum.</exception>
        public async Task<ServiceResult> GetDynamicItemAsync(ServiceResult.DynamicEnum dynamicType, CancellationToken cancellationToken, string urlParams = null)
        {
            // The connectivity check comes before the switch, so offline callers get a failed
            // result even for an unsupported enum value; PutDynamicItemAsync checks in the
            // opposite order.
            if (!App.IsConnected)
            {
                return ErrorExtensions.MakeFalseServiceResult("Unable to contact server due to detected network connectivity issues.", false);
            }

            string dynamicItemName;
            string httpScheme;
            string urlAddress;
            string endpoint;
            HttpMethod methodType;

            // Every case assigns all five locals and the default throws, which is what lets the
            // compiler treat them as assigned when the URL is built below.
            switch (dynamicType)
            {
                case ServiceResult.DynamicEnum.UserInfo:
                    dynamicItemName = "Expense Profiles";
                    httpScheme = "https://";
                    urlAddress = Constants.DalvinorServicesUrl;
                    endpoint = "/User/GetCurrentUserInfo";
                    methodType = HttpMethod.Get;
                    break;
                case ServiceResult.DynamicEnum.CostCenters:
                    dynamicItemName = "Cost Centers";
                    httpScheme = "https://";
                    urlAddress = Constants.DalvinorServicesUrl;
                    // urlParams is appended as given, without encoding; a null value concatenates
                    // as an empty string. Example: "12,34" gives
                    // "/Nat/MobileNatNodeList?groupIDList=12,34", sent as a POST with no body.
                    endpoint = "/Nat/MobileNatNodeList?groupIDList=" + urlParams;
                    methodType = HttpMethod.Post;
                    break;
                case ServiceResult.DynamicEnum.OtherExpenseType:
                    dynamicItemName = "Other Expense Types";
                    httpScheme = "https://";
                    urlAddress = "mobile.crewunion.example/DALVINOR.MAP.ExpenseServices";
                    endpoint = "/api/OtherExpenseType";
                    methodType = HttpMethod.Get;
                    break;
                case ServiceResult.DynamicEnum.RejectedItems:
                    // The employee number comes from the stored account for App.AccountId and is
                    // built into the path. These lookups run outside the try, so any exception
                    // they raise reaches the caller instead of becoming a failed ServiceResult.
                    var account0 = await App.GenericAccountRepo.GetAsync(App.AccountId).ConfigureAwait(false);
                    dynamicItemName = "Rejected Items";
                    httpScheme = "https://";
                    urlAddress = "mobile.crewunion.example/DALVINOR.MAP.ExpenseServices";
                    endpoint = "/api/RejectItems/EmployeeId/" + account0.EmployeeNumber + "?includeDeleted=false";
                    methodType = HttpMethod.Get;
                    break;
                case ServiceResult.DynamicEnum.AmountEditItems:
                    var account1 = await App.GenericAccountRepo.GetAsync(App.AccountId).ConfigureAwait(false);
                    dynamicItemName = "Amount Edit Items";
                    httpScheme = "https://";
                    urlAddress = "mobile.crewunion.example/DALVINOR.MAP.ExpenseServices";
                    endpoint = "/api/AmountEditItems/EmployeeId/" + account1.EmployeeNumber + "?includeDeleted=false";
                    methodType = HttpMethod.Get;
                    break;
                case ServiceResult.DynamicEnum.RejectedClaimsExpenses:
                    var account2 = await App.GenericAccountRepo.GetAsync(App.AccountId).ConfigureAwait(false);
                    dynamicItemName = "Rejected Claims/Expenses";
                    httpScheme = "https://";
                    urlAddress = "mobile.crewunion.example/DALVINOR.MAP.ExpenseServices";
                    endpoint = "/api/RejectClaims/EmployeeId/" + account2.EmployeeNumber + "?includeDeleted=false";
                    methodType = HttpMethod.Get;
                    break;
                default:
                    // Thrown outside the try, so the caller receives the exception rather than a
                    // ServiceResult.
                    throw new ArgumentOutOfRangeException(nameof(dynamicType),
                        "In DynamicService.GetDynamicItemAsync() - The ServiceResult instance being passed in must contain a valid ServiceResult.DynamicEnum.");
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The request URL is the scheme, then the host and path, then the endpoint with
                // any query string.
                return await GetDynamicResponseAsync(httpScheme + urlAddress + endpoint, cancellationToken, dynamicType, methodType, dynamicItemName).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is the only branch in this method that passes true as the second
                // argument.
                return ErrorExtensions.MakeFalseServiceResult($"The {dynamicItemName} request was canceled or timed out.", true);
            }
            catch (Exception ex)
            {
                return ErrorExtensions.MakeFalseServiceResult(ex.GetInnerExceptionsForDebugOrQa($"An error has been thrown while trying to make the {dynamicItemName} request.",
                    "Try again and contact the IT Help Desk if the problem persists."), false);
            }
        }

        /// <summary>
        /// Gets the dynamic response asynchronously.
        /// </summary>
        /// <param name="requestUrl">The request URL.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="dynamicType">Type of the dynamic.</param>
        /// <param name="httpMethod">The HTTP method.</param>
        /// <param name="dynamicItemName">Name of the dynamic item.</param>
        /// <returns>Task&lt;ServiceResult&gt;.</returns>
        public async Task<ServiceResult> GetDynamicResponseAsync(string requestUrl, CancellationToken cancellationToken, ServiceResult.DynamicEnum dynamicType, HttpMethod httpMethod, string dynamicItemName)
        {
            // Starting at true makes the first attempt always run the inherited authentication
            // check; the flag is raised again after a 401 or a failed expense token request.
            var needsAuth = true;
            string errorMessage = null;
            ServiceResult serviceResult = new ServiceResult();

            // Each branch that ends in continue uses up one of the four attempts. Example:
            // authentication fails once, the next attempt gets a 401, and the third returns the
            // data. If all four attempts end in continue, control falls through to the message
            // built after the loop.
            for (int i = 0; i < 4; ++i)
            {
                if (needsAuth)
                {
                    if (!await EnsureDalvinorAuthenticationAsync())
                    {
                        errorMessage = "DALVINOR Authentication failed.";
                        // needsAuth stays true, so the next attempt tries authentication again.
                        continue;
                    }

                    needsAuth = false;
                    cancellationToken.ThrowIfCancellationRequested();
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Only the expense-service items need the bearer token; UserInfo and CostCenters
                // rely on the cookies in App.CookieContainer.
                if (dynamicType == ServiceResult.DynamicEnum.RejectedItems || dynamicType == ServiceResult.DynamicEnum.AmountEditItems
                    || dynamicType == ServiceResult.DynamicEnum.RejectedClaimsExpenses || dynamicType == ServiceResult.DynamicEnum.OtherExpenseType)
                {
                    // Ensure ExpenseAPI Token exists
                    if (App.ExpenseToken.IsAuthTokenInvalid())
                    {
                        // A null result means the token was obtained; any other value is the error
                        // text. On failure the next attempt re-authenticates before asking for the
                        // token again.
                        var innerAuth = await GetAuthTokenAsync(AuthTokenType.ExpenseToken, cancellationToken).ConfigureAwait(false);
                        if (innerAuth != null)
                        {
                            errorMessage = innerAuth;
                            needsAuth = true;
                            continue;
                        }
                    }
                }

                using (var request = new HttpRequestMessage(httpMethod, requestUrl))
                {
                    if (dynamicType == ServiceResult.DynamicEnum.OtherExpenseType || dynamicType == ServiceResult.DynamicEnum.RejectedItems 
                        || dynamicType == ServiceResult.DynamicEnum.AmountEditItems || dynamicType == ServiceResult.DynamicEnum.RejectedClaimsExpenses)
                    {
                        // If the token is still invalid at this point, the request goes out
                        // without an Authorization header.
                        if (!App.ExpenseToken.IsAuthTokenInvalid())
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue(App.ExpenseToken.TokenType, App.ExpenseToken.AccessToken);
                        }
                    }

                    // A new client is made on each attempt, but it shares App.CookieContainer, so
                    // cookies set during authentication are sent with the request.
                    using (var client = CreateHttpClient(App.CookieContainer))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // ResponseHeadersRead returns as soon as the headers arrive; the body is
                        // still read in full on the next line, whatever the status.
                        using (var response =
                            await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                        {
                            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            // 401 is the only status that leads to a retry; the loop continues
                            // with re-authentication and keeps this message in case the attempts
                            // run out.
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                errorMessage = "The request failed, server response Status Code: " + response.StatusCode.ToString() + ". Try again and contact the IT Help Desk if the problem persists.";
                                needsAuth = true;
                                continue;
                            }

                            if (!response.IsSuccessStatusCode)
                            {
                                // Example: a 500 response with body "boom" gives "boom Status
                                // Code: InternalServerError"; with an empty body, only "Status
                                // Code: InternalServerError".
                                var failedAttemptError = !string.IsNullOrEmpty(content) ? content + " Status Code: " + response.StatusCode.ToString() : "Status Code: " + response.StatusCode.ToString();

                                // A 404 is reported as no items found and is not retried.
                                if (response.StatusCode == HttpStatusCode.NotFound)
                                {
                                    return ErrorExtensions.MakeFalseServiceResult("No " + dynamicItemName + " were found.\n\nServer response: " + failedAttemptError, false);
                                }

                                return ErrorExtensions.MakeFalseServiceResult("The request failed, server response: " + failedAttemptError + ". Contact the IT Help Desk if the problem persists.", false);
                            }

                            serviceResult.JsonResponse = content;

                            // A successful response with an empty body returns with Result still
                            // false and JsonResponse set to that empty string.
                            if (string.IsNullOrEmpty(serviceResult.JsonResponse))
                            {
                                serviceResult.ValidationErrors = "The requested data appears to be empty. Contact the IT Help Desk if the problem persists.";
                                return serviceResult;
                            }

                            // Result is true only when the body is non-empty; the caller reads the
                            // data from JsonResponse.
                            serviceResult.Result = true;
                            return serviceResult;
                        }
                    }
                }
            }

            // Reached only when all four attempts ended in continue; errorMessage then holds the
            // reason from the last failed attempt.
            serviceResult.ValidationErrors = string.IsNullOrEmpty(errorMessage)
                ? "Connecting to the server failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists."
                : errorMessage;

            return serviceResult;
        }

        /// <summary>
        /// Updates a Dynamic Item asynchronously using the Enum to decide which endpoint to hit.
        /// </summary>
        /// <param name="dynamicType">The type of endpoint to hit.</param>
        /// <param name="itemToUpdate">The the Dynamic Item to update.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task&lt;ServiceResult&gt;.</returns>
        public async Task<ServiceResult> PutDynamicItemAsync(ServiceResult.DynamicEnum dynamicType, object itemToUpdate, CancellationToken cancellationToken)
        {
            string dynamicItemName;
            string httpScheme;
            string urlAddress;
            string endpoint;

            // Only these three enum values can be updated, and each uses PUT, so no method is
            // chosen here.
            switch (dynamicType)
            {
                case ServiceResult.DynamicEnum.RejectedItems:
                    dynamicItemName = "Rejected Item";
                    httpScheme = "https://";
                    urlAddress = "mobile.crewunion.example/DALVINOR.MAP.ExpenseServices";
                    endpoint = "/api/RejectItems";
                    break;
                case ServiceResult.DynamicEnum.AmountEditItems:
                    dynamicItemName = "Amount Edit Item";
                    httpScheme = "https://";
                    urlAddress = "mobile.crewunion.example/DALVINOR.MAP.ExpenseServices";
                    endpoint = "/api/AmountEditItems";
                    break;
                case ServiceResult.DynamicEnum.RejectedClaimsExpenses:
                    dynamicItemName = "Rejected Claim";
                    httpScheme = "https://";
                    urlAddress = "mobile.crewunion.example/DALVINOR.MAP.ExpenseServices";
                    endpoint = "/api/RejectClaims";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dynamicType),
                        "In DynamicService.PutDynamicItemAsync() - The ServiceResult instance being passed in contains an invalid ServiceResult.DynamicEnum.");
            }

            // The enum value is validated before the connectivity check, so an unsupported type
            // throws even when offline.
            if (!App.IsConnected)
            {
                return ErrorExtensions.MakeFalseServiceResult($"Unable to contact server to update the {dynamicItemName}, due to detected network connectivity issues.", false);
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The URL is built the same way as for reads: scheme, host and path, then
                // endpoint.
                return await PutDynamicResponseAsync(httpScheme + urlAddress + endpoint, cancellationToken, itemToUpdate, dynamicType).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return ErrorExtensions.MakeFalseServiceResult($"The {dynamicItemName} request was canceled or timed out.", true);
            }
            catch (Exception ex)
            {
                return ErrorExtensions.MakeFalseServiceResult(ex.GetInnerExceptionsForDebugOrQa($"An error has been thrown while trying to make the {dynamicItemName} request.",
                    "Try again and contact the IT Help Desk if the problem persists."), false);
            }
        }
        #endregion
        #region "Private Methods"
        /// <summary>
        /// Puts the dynamic response asynchronously.
        /// </summary>
        /// <param name="requestUrl">The request URL.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="itemToUpdate">The item to update.</param>
        /// <param name="dynamicType">Type of the dynamic.</param>
        /// <returns>Task&lt;ServiceResult&gt;.</returns>
        private async Task<ServiceResult> PutDynamicResponseAsync(string requestUrl, CancellationToken cancellationToken, object itemToUpdate, ServiceResult.DynamicEnum dynamicType)
        {
            string errorMessage = null;

            var buildContent = string.Empty;

            var needsAuth = true;
            // DyanmicType is carried only by the success result and the result after the attempts
            // run out; results built by MakeFalseServiceResult do not set it here.
            var serviceResult = new ServiceResult { DyanmicType = dynamicType };

            // The body is serialized once, before the loop, and reused on every attempt. A cast to
            // a DTO type that does not match itemToUpdate throws InvalidCastException, which
            // PutDynamicItemAsync turns into a failed result.
            switch (dynamicType)
            {
                case ServiceResult.DynamicEnum.RejectedItems:
                    buildContent = await Task.Run(() => JsonConvert.SerializeObject((RejectItemDto)itemToUpdate)).ConfigureAwait(false);
                    break;
                case ServiceResult.DynamicEnum.AmountEditItems:
                    buildContent = await Task.Run(() => JsonConvert.SerializeObject((AmountEditItemDto)itemToUpdate)).ConfigureAwait(false);
                    break;
                case ServiceResult.DynamicEnum.RejectedClaimsExpenses:
                    buildContent = await Task.Run(() => JsonConvert.SerializeObject((RejectClaimDto)itemToUpdate)).ConfigureAwait(false);
                    break;
            }

            // Same four-attempt pattern as GetDynamicResponseAsync: only authentication failures,
            // token failures and 401 responses use up an attempt and retry.
            for (int i = 0; i < 4; ++i)
            {
                if (needsAuth)
                {
                    if (!await EnsureDalvinorAuthenticationAsync())
                    {
                        errorMessage = "DALVINOR Authentication failed.";
                        continue;
                    }

                    needsAuth = false;
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Ensure ExpenseAPI Token exists
                if (App.ExpenseToken.IsAuthTokenInvalid())
                {
                    var innerAuth = await GetAuthTokenAsync(AuthTokenType.ExpenseToken, cancellationToken);
                    if (innerAuth != null)
                    {
                        errorMessage = innerAuth;
                        needsAuth = true;
                        continue;
                    }
                }

                // New content is built on each attempt because disposing the request also disposes
                // its content. Replacing ContentType sets "application/json" without the charset
                // parameter that StringContent adds by default.
                HttpContent content = new StringContent(buildContent);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                using (var request = new HttpRequestMessage(HttpMethod.Put, requestUrl) { Content = content })
                {
                    // The Authorization header is set here whether or not the token is valid,
                    // unlike the read path, which checks first.
                    request.Headers.Authorization = new AuthenticationHeaderValue(App.ExpenseToken.TokenType, App.ExpenseToken.AccessToken);
                    using (var client = CreateHttpClient(App.CookieContainer))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        using (var response =
                            await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                        {
                            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            // On 401 the message includes the response body when there is one, and
                            // the next attempt re-authenticates.
                            if (response.StatusCode == HttpStatusCode.Unauthorized)

                            {
                                var failedAttemptError = string.IsNullOrEmpty(responseContent) ? "Status Code: " + response.StatusCode.ToString() : responseContent + " Status Code: " + response.StatusCode.ToString();
                                errorMessage = "The request failed, server response: " + failedAttemptError + ". Try again and contact the IT Help Desk if the problem persists.";
                                needsAuth = true;
                                continue;
                            }

                            // Any other non-success status, 404 included, ends the call at once
                            // without a retry.
                            if (!response.IsSuccessStatusCode)
                            {
                                var failedAttemptError = string.IsNullOrEmpty(responseContent) ? "Status Code: " + response.StatusCode.ToString() : responseContent + " Status Code: " + response.StatusCode.ToString();
                                return ErrorExtensions.MakeFalseServiceResult("The request failed, server response: " + failedAttemptError + ". Contact the IT Help Desk if the problem persists.", false);
                            }

                            // The body of a successful response is ignored; only Result is set.
                            serviceResult.Result = true;
                            return serviceResult;
                        }
                    }
                }
            }

            // Reached only after four attempts ended in continue; the last recorded reason is
            // reported, or a generic message if none was recorded.
            serviceResult.ValidationErrors = string.IsNullOrEmpty(errorMessage)
                ? "Connecting to the server failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists."
                : errorMessage;

            return serviceResult;
        }
        #endregion
    }
}

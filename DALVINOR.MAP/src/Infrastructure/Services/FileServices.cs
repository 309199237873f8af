/*
 * Downloads a PDF over HTTP and returns its bytes, content type and file name in a ServiceResult,
 * or returns a failed ServiceResult with a message. GetFileAsync checks connectivity and builds
 * the request URL from the file type: a fixed endpoint for a logbook, or the caller's url as given
 * for the other kind. It also turns cancellation and other exceptions into failed results.
 * GetFileResponseAsync makes up to four attempts, each redoing whatever authentication the
 * previous failure called for, then sends a GET that accepts PDF. It reads shared App state: the
 * connectivity flag, the TascToken and the cookie container.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using Logger = DALVINOR.MAP.LoggingInstance.Logger;
using DALVINOR.MAP.Infrastructure.Repositories;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Infrastructure.Services
{
	/// <inheritdoc />
	public class FileServices : BaseService, IFileServices
	{
		/// <inheritdoc />
		public async Task<ServiceResult> GetFileAsync(ServiceResult.FileEnum fileType, CancellationToken cancellationToken, string url)
		{
			// The offline check comes before the switch, so an unknown file type is only thrown
			// for when connected. Only the cancellation branch below passes true as the second
			// argument.
			if(!App.IsConnected)
				return ErrorExtensions.MakeFalseServiceResult("Unable to retrieve the file due to detected network connectivity issues.", false);

			string serverUrl;
			string path;
			string parameters;

			// The three parts are joined at the send call. For the file kind, the server and
			// parameter parts are empty, so the request URL is exactly the url argument.
			switch(fileType)
			{
				case ServiceResult.FileEnum.Logbook:
					serverUrl = "https://";
					path = "mobile.crewservices.example/tripinfoservices";
					parameters = "/reports/logbook?format=pdf";
					break;
				case ServiceResult.FileEnum.DalvinorFile:
					serverUrl = string.Empty;
					path = url;
					parameters = string.Empty;
					break;
				default:
					// Any other enum value throws rather than returning a failed result, and
					// because this is outside the try block the exception reaches the caller.
					throw new ArgumentOutOfRangeException("fileType", "In FileService.GetFileAsync() - The ServiceResult instance being passed in must contain a valid ServiceResult.FileEnum.");
			}

			try
			{		
				// A token already canceled before the download starts lands in the
				// OperationCanceledException handler, giving the same result as a cancel during
				// SendAsync.
				cancellationToken.ThrowIfCancellationRequested();
				ServiceResult fileResult = await GetFileResponseAsync($"{serverUrl}{path}{parameters}", HttpMethod.Get, cancellationToken, fileType);

				return fileResult;
			}
			catch(OperationCanceledException)
			{
				return ErrorExtensions.MakeFalseServiceResult("Download attempt was canceled or timed out.", true);
			}
			catch(Exception e)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(e);

				// Any other exception is reported to App Center and becomes a failed result whose
				// text comes from GetInnerExceptionsForDebugOrQa, with the two strings as the
				// production message and advice.
				string errorMessage = ErrorExtensions.GetInnerExceptionsForDebugOrQa(e

					//For production env
					, "An error has been thrown while trying to download a file."
					, "Try again and contact the IT Help Desk if the problem persists.");

				return ErrorExtensions.MakeFalseServiceResult(errorMessage, false);
			}
		}

		private async Task<ServiceResult> GetFileResponseAsync(string requestUrl, HttpMethod httpMethod, CancellationToken cancellationToken, ServiceResult.FileEnum fileType)
		{
			string LogMsgHdr = "In FileService.GetFileResponseAsync() -";
			// needsAuth starts true, so the first attempt always runs
			// EnsureDalvinorAuthenticationAsync; later attempts rerun it only after a token
			// failure, a 302 or a 401 sets it again.
			bool needsAuth = true;
			string errorMessage = null;
			ServiceResult serviceResult = new ServiceResult();
			HttpClient httpClient = null;

			int retryCount = 0;
			// With post-increment the test sees 0, 1, 2, 3, so the body runs at most four times.
			// Each continue uses up one attempt.
			while(retryCount++ < 4)
			{
				if(needsAuth)
				{
					if(!await EnsureDalvinorAuthenticationAsync().ConfigureAwait(false))
					{
						errorMessage = "DALVINOR Authentication failed.";
						Logger.Debug(() => LogMsgHdr + " " + errorMessage);
						continue;
					}

					needsAuth = false;
				}

				if(fileType == ServiceResult.FileEnum.Logbook)
				{
					// The logbook request needs a valid TascToken; if renewing it fails, the next
					// attempt redoes base authentication before trying the token again.
					if(App.TascToken.IsAuthTokenInvalid())
					{
						string accessTokenErrorMessage = await GetAuthTokenAsync(AuthTokenType.TascToken, cancellationToken).ConfigureAwait(false);

						if(accessTokenErrorMessage != null)
						{
							errorMessage = accessTokenErrorMessage;
							needsAuth = true;
							continue;
						}
					}
				}
				else if(fileType == ServiceResult.FileEnum.DalvinorFile)
				{
					//Authenticate with the Dnn site to get its cookies
					CookieContainer dnnSiteCookies = new CookieContainer();

					// The file kind logs in to the Dnn site on every attempt with a fresh cookie
					// container, and a failure here returns at once without retrying.
					if(!await AuthenticateWithDnnSiteAsync(dnnSiteCookies).ConfigureAwait(false))
					{
						return ErrorExtensions.MakeFalseServiceResult("Failed to retrieve the file. Try again and contact the IT Help Desk if the problem persists.", false);
					}

					httpClient = CreateHttpClient(dnnSiteCookies);
				}

				// The logbook kind has no client on its first attempt, so it uses the shared App
				// cookie container.
				if(httpClient == null)
				{
					httpClient = CreateHttpClient(App.CookieContainer);
				}

				HttpRequestMessage requestMessage = new HttpRequestMessage(httpMethod, requestUrl);

				requestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(Constants.ContentType.PDF));

				if(fileType == ServiceResult.FileEnum.Logbook)
				{
					requestMessage.Headers.Authorization = new AuthenticationHeaderValue(string.IsNullOrEmpty(App.TascToken.TokenType) ? "bearer" : App.TascToken.TokenType, App.TascToken.AccessToken);
				}

				HttpResponseMessage response = await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);

				// 302 and 401 are treated as a lost session: the message is kept, needsAuth is set
				// and the loop tries again. Any other non-success code fails at once.
				if(response.StatusCode == HttpStatusCode.Found || response.StatusCode == HttpStatusCode.Unauthorized)
				{
					string responseMessage = string.IsNullOrEmpty(response.ReasonPhrase) ? $"Status Code: {response.StatusCode.ToString()}" : $"{response.ReasonPhrase}. Status Code: {response.StatusCode.ToString()}";
					errorMessage = $"Failed to retrieve the file, server response: {responseMessage}. Try again and contact the IT Help Desk if the problem persists.";
					needsAuth = true;
					continue;
				}
				else if(!response.IsSuccessStatusCode)
				{
					string responseMessage = string.IsNullOrEmpty(response.ReasonPhrase) ? $"Status Code: {response.StatusCode.ToString()}" : $"{response.ReasonPhrase}. Status Code: {response.StatusCode.ToString()}";
					return ErrorExtensions.MakeFalseServiceResult($"Failed to retrieve the file, server response: {responseMessage}. Try again and contact the IT Help Desk if the problem persists.", false);
				}

				serviceResult.FileBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

				if(serviceResult.FileBytes == null)
				{
					serviceResult.ValidationErrors = $"The downloaded file appears to be empty.";
					return serviceResult;
				}

				// Only a PDF content type counts as success; for example, an HTML page returned
				// with 200 is tracked as an unexpected response and reported as a failure.
				if(response.Content.Headers.ContentType.MediaType == Constants.ContentType.PDF)
				{
					serviceResult.ContentType = response.Content.Headers.ContentType.ToString();
					// Prefers the Content-Disposition name, else the URL path's last segment;
					// quotes and backslashes are trimmed from both ends and spaces become
					// underscores, so "\"My Log.pdf\"" becomes My_Log.pdf.
					serviceResult.FileName = (response.Content.Headers.ContentDisposition?.FileName ?? GetFileName(requestUrl)).Trim('\"', '\\').Replace(" ", "_");
					serviceResult.Result = true;
				}
				else
				{
					await TrackingEventHelper.TrackActivityAsync($"Unexpected file download response. Received content type '{response.Content.Headers.ContentType.MediaType}' from '{requestMessage.RequestUri.AbsoluteUri}'").ConfigureAwait(false);
					return ErrorExtensions.MakeFalseServiceResult($"Failed to download the file. An unexpected response was received. Try again and contact the IT Help Desk if the problem persists.", false);
				}
				
				return serviceResult;
			}

			httpClient?.Dispose();
			// Reached only when all four attempts ended with continue. Result stays false and the
			// message is the last recorded error, or a generic one if none was set.
			serviceResult.ValidationErrors = string.IsNullOrEmpty(errorMessage) ? $"Retrieving the file failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists." : errorMessage;
			return serviceResult;
		}

		/// <summary>
		/// Takes the last segment of the URL's path, so /docs/a/report.pdf gives report.pdf. The
		/// Uri constructor throws for a relative or malformed url.
		/// </summary>
		private static string GetFileName(string url)
		{
			Uri uri = new Uri(url);

			if(string.IsNullOrEmpty(uri.LocalPath))
			{
				throw new ArgumentException("The local path is null or empty.");
			}

			string path = System.IO.Path.GetFileName(uri.LocalPath);

			return path ?? "Unknown" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + ".pdf";
		}

		/// <summary>
		/// Reads credentials from the first stored account, and First throws if there is none. The
		/// authenticator fills the given cookie container, which the caller then hands to its
		/// HttpClient.
		/// </summary>
		private async Task<bool> AuthenticateWithDnnSiteAsync(CookieContainer cookieContainer)
		{
			//Get authentication credentials from the app db
			AccountRepository accountRepository =  new AccountRepository(new GenericRepository<Account>());
			Account dbAccount = (await accountRepository.AllAsync().ConfigureAwait(false)).First();

			DnnSiteAuthenticator dnsSiteWebController = new DnnSiteAuthenticator(Logger.Instance);
			return await dnsSiteWebController.AuthenticateAsync(cookieContainer, dbAccount.EmployeeNumber, dbAccount.DalvinorPassword).ConfigureAwait(false);
		}		
	}
}

/*
 * Fetches trip info for the signed-in account by posting a JSON request and deserializing the
 * reply into a TripInfoResponse. The request carries two credentials built from the stored
 * account's employee number and passwords, the option flags copied from the given profile, and the
 * leg text from the message parameter when one is present. It makes up to four attempts; each
 * first redoes base authentication when flagged and renews the TascToken when it is invalid, then
 * posts with that token in the Authorization header. Failures it detects come back as a
 * TripInfoResponse with StatusCode 20 and a message.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.TripInfo;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using Logger = DALVINOR.MAP.LoggingInstance.Logger;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Infrastructure.Services
{
	/// <inheritdoc />
	public class FlightService : BaseService, IFlightServices
	{
		/// <inheritdoc />
		public async Task<TripInfoResponse> GetTripInfoAsync(Profile currentProfile, RenderMessage message, CancellationToken cancellationToken)
		{
			// StatusCode 20 marks every failure this method builds itself; other codes can only
			// come from a deserialized server reply.
			if(!App.IsConnected)
				return new TripInfoResponse { StatusCode = 20, StatusMessage = "Unable to retrieve Trip Info data due to detected connectivity issues." };

			bool needsAuth = true;
			string errorMessage = null;
			TripInfoRequest request = new TripInfoRequest();
			// A missing account or an empty employee number stops the request before any network
			// call.
			Account dbAccount = await App.AccountRepo.GetAsync(App.AccountId);

			if(string.IsNullOrEmpty(dbAccount?.EmployeeNumber))
				return new TripInfoResponse { StatusCode = 20, StatusMessage = "Failed to get find Account Info while attempting to retrieve Trip Info data. Please attempt to verify your account credentials and try again." };

			if(cancellationToken.IsCancellationRequested)
				return new TripInfoResponse { StatusCode = 20, StatusMessage = "The Trip Info request was canceled or timed out." };

			// A missing password is sent as an empty string rather than null, for both the "DECS"
			// and "RES" entries, and both use the same employee number.
			Credential AccountDecCredential = new Credential("DECS", dbAccount.EmployeeNumber, string.IsNullOrEmpty(dbAccount.DecPassword) ? string.Empty : dbAccount.DecPassword);
			request.Credentials.Add(AccountDecCredential);

			Credential AccountResCredential = new Credential("RES", dbAccount.EmployeeNumber, string.IsNullOrEmpty(dbAccount.ResPassword) ? string.Empty : dbAccount.ResPassword);
			request.Credentials.Add(AccountResCredential);

            //Copy the profile properties into the request
			    request.HI3 = currentProfile.HI3;
			    request.HI117 = currentProfile.HI117;
			    request.Hotel = currentProfile.Hotel;
			    request.MEL = currentProfile.MEL;
			    request.TPS = currentProfile.TPS;
			    request.WeatherDeparture = currentProfile.WeatherDeparture;
			    request.WeatherArrival = currentProfile.WeatherArrival;
			    request.ForecastDeparture = currentProfile.ForecastDeparture;
			    request.ForecastArrival = currentProfile.ForecastArrival;
			    request.VolcanicAsh = currentProfile.VolcanicAsh;
			    request.CrewInfo = currentProfile.CrewInfo;
			    request.FlightPlan = currentProfile.FlightPlan;
			    request.StandbyListLoad = currentProfile.StandbyListLoad;
			    request.StandbyListAll = currentProfile.StandbyListAll;
			    request.StandbyListSpecial = currentProfile.StandbyListSpecial;
			    request.StandbyListArmed = currentProfile.StandbyListArmed;
			
            // LegInfo is set only when a parameter exists. The cast throws if Param is not a
            // string, and because this is outside the try, that exception reaches the caller.
            if(message?.Param != null)
			{
				request.LegInfo = (string)message.Param;
			}				

			int retryCount = 0;
			// With post-increment the body runs at most four times, and each continue from an
			// authentication, token or 302 failure uses up one attempt.
			while(retryCount++ < 4)
			{
				if(needsAuth)
				{
					// needsAuth starts true, so the first attempt always authenticates; it is set
					// again only by a failed token renewal or a 302 reply.
					bool staffAuthResult = await EnsureDalvinorAuthenticationAsync();
					
					if(!staffAuthResult)
					{
						errorMessage = "DALVINOR Authentication failed.";
						Logger.Debug(() => "In FlightService.GetTripInfoAsync() - " + errorMessage);
						continue;
					}

					needsAuth = false;

					//Check for Cancellation Request Result
					if(cancellationToken.IsCancellationRequested)
						return new TripInfoResponse { StatusCode = 20, StatusMessage = "The Trip Info request was canceled or timed out." };
				}

				// Checked on every attempt regardless of needsAuth, so a token that is still valid
				// is reused without a renewal call.
				if(App.TascToken.IsAuthTokenInvalid())
				{
					string accessTokenErrorMessage = await GetAuthTokenAsync(AuthTokenType.TascToken, cancellationToken);
					if(accessTokenErrorMessage != null)
					{
						errorMessage = accessTokenErrorMessage;
						needsAuth = true;
						continue;
					}
				}

				// A new client on the shared App cookie container is made and disposed for each
				// attempt; a continue inside these using blocks still disposes the response,
				// request and client first.
				using(HttpClient httpClient = CreateHttpClient(App.CookieContainer))
				{
					try
					{
						//Serialize the request to a Json string
						string jsonString = JsonConvert.SerializeObject(request);

						HttpContent httpContent = new StringContent(jsonString);

						httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

						using(HttpRequestMessage requestMessage =
							new HttpRequestMessage(HttpMethod.Post, "https://mobile.crewservices.example/tripinfoservices/tripinfo")
							{
								Content = httpContent
							})
						{
							requestMessage.Headers.Authorization = new AuthenticationHeaderValue(string.IsNullOrEmpty(App.TascToken.TokenType) ? "bearer" : App.TascToken.TokenType, App.TascToken.AccessToken);

							// A cancel here goes to the OperationCanceledException handler below
							// and returns the canceled-or-timed-out message.
							cancellationToken.ThrowIfCancellationRequested();

							using(HttpResponseMessage response = await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
							{
								// Only 302 triggers reauthentication here; a 401 falls into the
								// non-success branch and returns at once.
								if(response.StatusCode == HttpStatusCode.Found)
								{
									string responseMessage = string.IsNullOrEmpty(response.ReasonPhrase) ? $"Status Code: {response.StatusCode.ToString()}" : $"{response.ReasonPhrase}. Status Code: {response.StatusCode.ToString()}";
									errorMessage = $"Failed to retrieve new Trip Info data, server response: {responseMessage}. Try again and contact the IT Help Desk if the problem persists.";
									needsAuth = true;
									continue;
								}
								else if(!response.IsSuccessStatusCode)
								{
									string responseMessage = string.IsNullOrEmpty(response.ReasonPhrase) ? $"Status Code: {response.StatusCode.ToString()}" : $"{response.ReasonPhrase}. Status Code: {response.StatusCode.ToString()}";
									return new TripInfoResponse { StatusCode = 20, StatusMessage = $"Failed to retrieve new Trip Info data, server response: {responseMessage}. Try again and contact the IT Help Desk if the problem persists." };
								}

								string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

								// A successful status with an empty body is still reported as a
								// failure.
								if(string.IsNullOrEmpty(responseString))
								{
									return new TripInfoResponse { StatusCode = 20, StatusMessage = "No error were detected but the response is empty." };
								}

								// The server's own StatusCode and StatusMessage come through
								// unchanged in the deserialized reply.
								return JsonConvert.DeserializeObject<TripInfoResponse>(responseString);
							}
						}
					}
					catch(OperationCanceledException)
					{
						return new TripInfoResponse { StatusCode = 20, StatusMessage = "The Trip Info request was canceled or timed out." };
					}
					catch(Exception e)
					{
						// Any other exception inside the try, including a JSON parse error, is
						// reported to App Center and returned with code 20 and a message from
						// GetInnerExceptionsForDebugOrQa.
						Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
						return new TripInfoResponse { StatusCode = 20, StatusMessage = e.GetInnerExceptionsForDebugOrQa("An exception occurred while attempting to retrieve new Trip Info data", "Try again and contact the IT Help Desk if the problem persists.") };
					}
				}
			}

			// Reached only after all four attempts ended with continue; the last recorded error is
			// returned, or a generic message if none was set.
			return new TripInfoResponse { StatusCode = 20, StatusMessage = string.IsNullOrEmpty(errorMessage) ? "Retrieving new Trip Info data failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists." : errorMessage };
		}
	}
}

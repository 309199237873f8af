using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
	/// <summary>
	/// These extension helpers set App.SkipPinCheck before opening system UI, so that leaving the
	/// app for that UI is handled differently by the PIN check.
	/// </summary>
	public static class NetworkHelper
	{
		#region Public Static Properties

		//Determine whether Permission check is already in progress to prevent multiple executions
		public static bool PermissionCheckInProgress { get; private set; } = false;

		#endregion Public Static Properties

		#region Public Static Methods

		/// <summary>
		/// Attempt to initiate a phone call with the provided phone number
		/// </summary>
		/// <param name="phoneNumber">Phone number to use in communications</param>
		public static async Task<bool> ToDevicePhoneAsync(this string phoneNumber)
		{
			//Bail out if Permission checking is already in progress and simply return true
			if (PermissionCheckInProgress) { return true; }

			//Check for Phone Call permissions before Dialing
			if (!await CheckRequestPermissionWithErrorMessageAsync<Permissions.Phone>())
				return true;

			// A denied permission and a busy check both return true above, so false means only
			// that the dialer itself failed. The flag is set before the dialer takes the app to
			// the background, and it is not reset here.
			App.SkipPinCheck = true;
			try
			{
				PhoneDialer.Open(phoneNumber);
				return true;
			}
			catch (ArgumentNullException)
			{
				// PhoneDialer.Open throws this for a null, empty or whitespace number; the method
				// then returns false.
				Console.WriteLine("Number was null or white space.");
			}
			catch (FeatureNotSupportedException)
			{
				Console.WriteLine("Phone Dialer is not supported on this device.");
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Error opening Phone Dialer: {ex.Message}");
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			}

			return false;
		}

		/// <summary>
		/// Parse the passed in url assuming it's a well formed EMAIL Url and open an email draft
		/// with the values of its parameters (to/subject/body)
		/// </summary>
		/// <param name="url">Url to parse</param>
		/// <returns>Always true once the email url has been handled</returns>
		public static bool FormatAndSendEmailUrl(string url)
		{
			//Expected URL format - mailto:emailaddress?subject=my subject&body=my body
			string[] emailParameters = url.Replace("mailto:", string.Empty).Split('?');

			//Temp email eaders
			string subjectHeader = string.Empty;
			string bodyHeader = string.Empty;
			string toHeader = string.Empty;
			List<string> emailParametersCombined = null;

			//Parse out parameters
			if (emailParameters.Length > 1)
			{
				// "subject=Hi&body=Yo" becomes ["subject=Hi", "body=Yo"]. The list stays null when
				// there is no "?", and the ?. lookups below then return null.
				emailParametersCombined = emailParameters[1].Split('&').ToList();
			}

			//Check if email url contains subject,email, and body parameters in any order
			if (!string.IsNullOrEmpty(emailParameters[0]))
			{
				toHeader = emailParameters[0];
			}
			else if (url.Contains("to="))
			{
				// The prefix is matched without regard to case, so "TO=" is found too. Unlike
				// subject and body, this value is not URL-decoded.
				var toParameter = emailParametersCombined?.FirstOrDefault(emailParam => emailParam.ToLowerInvariant().StartsWith("to="));
				if (!string.IsNullOrEmpty(toParameter))
				{
					toHeader = toParameter.Substring("to=".Length);
				}
			}

			if (url.Contains("subject="))
			{
				var subjectParameter = emailParametersCombined?.FirstOrDefault(emailParam => emailParam.ToLowerInvariant().StartsWith("subject="));
				if (!string.IsNullOrEmpty(subjectParameter))
				{
					// UrlDecode turns "+" and "%20" into spaces. For example, "my+subject" becomes
					// "my subject".
					subjectHeader = WebUtility.UrlDecode(subjectParameter.Substring("subject=".Length));
				}
			}

			if (url.Contains("body="))
			{
				var bodyParameter = emailParametersCombined?.FirstOrDefault(emailParam => emailParam.ToLowerInvariant().StartsWith("body="));
				if (!string.IsNullOrEmpty(bodyParameter))
				{
					bodyHeader = WebUtility.UrlDecode(bodyParameter.Substring("body=".Length));
				}
			}

			// A failure is reported to the web view through the "WebViewAlert" message rather than
			// through the return value.
			if (!SendEmail(subjectHeader, bodyHeader, false, toHeader))
			{
				MessagingCenter.Send(new string[] { "ERROR", "This device seems to be unable to send emails at this time or an error occurred." }, "WebViewAlert");
			}

			// True means only that the URL was handled, never that the email was sent.
			return true;
		}

		/// <summary>
		/// Try to open the header device email application interface and build the email
		/// based on the passed in params
		/// </summary>
		/// <param name="subject">Email Subject param</param>
		/// <param name="body">Email body param</param>
		/// <param name="html">Determine if email body is in HTML format</param>
		/// <param name="emailAddress">Target Email Address</param>
		/// <returns></returns>
		public static bool SendEmail(string subject, string body, bool html, string emailAddress)
		{
			//Check if email-address string is populated and check if it contains an "@" followed by a "." otherwise bail out
			if (!string.IsNullOrEmpty(emailAddress))
			{
				// An empty address passes this check, and the draft opens without a recipient. A
				// non-empty address needs both an "@" and a ".", in any position.
				if (!emailAddress.Contains("@") || !emailAddress.Contains("."))
				{
					return false;
				}
			}

			// Set before the native draft UI opens, and not reset on any path here.
			App.SkipPinCheck = true;
			try
			{
				//Pass Params to the Native Email Service/renderer
				return DependencyService.Get<INativeHelper>().ShowEmailDraft(subject, body, html, emailAddress);
			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			}

			return false;
		}

		/// <summary>
		/// Check a given Permission and redirect user to Application settings if it's disabled or restricted
		/// </summary>
		/// <typeparam name="T">Typeof the Permissions class to check for</typeparam>
		/// <returns></returns>
		public static async Task<bool> CheckRequestPermissionWithErrorMessageAsync<T>()
			where T : Permissions.BasePlatformPermission, new()
		{
			T permission = new();

			App.SkipPinCheck = true;
			var resultText = await CheckRequestPermissionWithErrorTextAsync(permission);
			App.SkipPinCheck = false;

			//Perm check is granted or hasn't been required
			if (resultText == null)
				return true;

			//Return if code is missing a value.
			if (resultText.Length < 2) { return false; }

			//Show Popup Warning Dialog if check is denied/restricted or Disabled
			Device.BeginInvokeOnMainThread(async () =>
			{
				// The dialog is queued on the main thread and not awaited, so the outer method has
				// already returned false before the user answers. DisplayAlert returns true only
				// for the "Settings" button.
				if (await App.AppNavPage.CurrentPage.DisplayAlert(resultText[0], resultText[1], "Settings", "OK"))
				{
					try
					{
						AppInfo.ShowSettingsUI();
					}
					catch (Exception)
					{
						await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "An error occurred while attempting to navigate to the DALVINOR Mobile App's device settings. Please try navigating there manually.Contact the IT Help Desk if the problem persists.", "OK");
					}
				}
			});
			return false;
		}

		/// <summary>
		/// Check a given Permission and return the appropriate error message if denied
		/// </summary>
		/// <typeparam name="T">Typeof the Permissions class to check for</typeparam>
		/// <returns></returns>
		public static async Task<string[]> CheckRequestPermissionWithErrorTextAsync<T>()
			where T : Permissions.BasePlatformPermission, new()
		{
			var resultText = await CheckRequestPermissionWithErrorTextAsync(new T());
			return resultText;
		}

		#endregion Public Static Methods

		#region Private Static Methods

		/// <summary>
		/// Essentials requires that the permission class is passed in as a value directly and not a variable, which is
		/// why this check is duplicated to allow checking for permissions via a variable or the permission directly
		/// </summary>
		/// <param name="permission"></param>
		/// <returns></returns>
		private static async Task<string[]> CheckRequestPermissionWithErrorTextAsync(Permissions.BasePlatformPermission permission)
		{
			// The flag is set only for the duration of the check and request;
			// CheckRequestPermissionAsync catches every exception, so the reset on the next line
			// always runs.
			PermissionCheckInProgress = true;
			var status = await CheckRequestPermissionAsync(permission);
			PermissionCheckInProgress = false;

			switch (status)
			{
				case PermissionStatus.Denied:
					string deniedMessage = GetPermissionVerbString(permission);
					return new string[] { "ERROR", $"Permission to {deniedMessage} was not granted. To use this feature, please grant {permission?.ToString()} permissions by attempting the same action again or by using your device's Application Settings." };

				case PermissionStatus.Disabled:
					return new string[] { "ERROR", $"The device's {permission?.ToString()} feature(s) appear to be disabled." };

				case PermissionStatus.Restricted:
				case PermissionStatus.Unknown:
					string unknownMessage = GetPermissionVerbString(permission);
					return new string[] { "ALERT", $"Permission to {unknownMessage} appears to be restricted or unknown. Attempting to run {unknownMessage} action anyway but please verify phone permissions in the device's Application Settings." };

				case PermissionStatus.Granted:
					// Null is the only result that means the action may proceed.
					return null;

				default:
					// An empty array tells CheckRequestPermissionWithErrorMessageAsync to return
					// false without showing any dialog.
					return new string[] { };
			}
		}

		private static async Task<PermissionStatus> CheckRequestPermissionAsync(Permissions.BasePlatformPermission permission)
		{
			try
			{
				PermissionStatus status = await permission.CheckStatusAsync();

				// The user is asked only when the permission is not already granted, so a granted
				// permission never prompts.
				if (status != PermissionStatus.Granted)
				{
					status = await permission.RequestAsync();
				}

				return status;
			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
				// Any failure while checking or requesting is reported as Unknown, so the caller
				// gets the "ALERT" text and the settings dialog instead of an exception.
				return PermissionStatus.Unknown;
			}
		}

		/// <summary>
		/// Retrieve a string value as a verb associated with the passed in permission enum type
		/// </summary>
		/// <param name="permission"></param>
		/// <returns></returns>
		private static string GetPermissionVerbString(Permissions.BasePlatformPermission permission)
		{
			if (permission is Permissions.LocationAlways)
				return "always access location information";

			else if (permission is Permissions.Phone)
				return "initiate a phone call";

			else if (permission is Permissions.StorageWrite)
				return "save/read a file";

			// Only LocationAlways, Phone and StorageWrite have a verb. Any other permission that
			// ends up Denied, Restricted or Unknown throws here instead of producing a message.
			throw new ArgumentOutOfRangeException(nameof(permission), $"\nIn {nameof(NetworkHelper)}.{nameof(CheckRequestPermissionAsync)}() - The passed in permission ({permission}) has either not been defined in this method or needs to be uncommented.\n");
		}
		#endregion Private Static Methods
	}
}

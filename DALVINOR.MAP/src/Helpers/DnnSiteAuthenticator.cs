using System;
using System.Net;
using System.Threading.Tasks;
using DALVINOR.MAP.Infrastructure;
using DALVINOR.MAP.Logging;
using SimpleBrowser;

namespace DALVINOR.MAP.Helpers
{
    /// <summary>
    /// Used to ensure that we are logged into the member web site at app startup in order
    /// to share the authentication cookies with all of the WebViews in Xamarin Forms' embedded 
    /// browsers.  Hopefully, this will prevent many of the random DNN site login prompts that 
    /// occur in the WebViews and will also increase the odds that we can use the DNN authentication
    /// cookies in secure API calls.
    /// </summary>
    internal class DnnSiteAuthenticator
    {
        private ILogger Logger { get; }
        
        public DnnSiteAuthenticator(ILogger logger)
        {
            Logger = logger;
        }

        public async Task<bool> AuthenticateAsync(CookieContainer cookieContainer, string empNumber, string dalvinorPassword)
        {
            string LogMsgHdr = $"{nameof(DnnSiteAuthenticator)} - ";

            try
            {
                var browser = new Browser
                {
                    UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; en-US) AppleWebKit/534.10 (KHTML, like Gecko) Chrome/8.0.552.224 Safari/534.10",
                    Cookies = cookieContainer,
                    Timeout = (int)ConstantNetworkSettings.RequestTimeout.TotalMilliseconds
                };
                
                var dnnSecureUrl = Constants.SecureProtocol + Constants.DalvinorSiteUrl + "/MemberHome";

                await ExecuteWithResilienceAsync(() =>
                {
                    browser.Navigate(dnnSecureUrl);
                    ThrowIfBrowserHasError(browser);
                    return Task.CompletedTask;
                }).ConfigureAwait(continueOnCapturedContext: false);
                
                if (browser.Url.AbsoluteUri.StartsWith(dnnSecureUrl))
                {
                    Logger.Debug(() => "User is already authenticated with DNN site.");
                    return true; // Already authenticated, we are done
                }

                var loginForm = browser.Select("#loginForm");
                if (loginForm.Exists)
                {
                    // Fill in the login form
                    var loginControl = loginForm.Select("#userNameInput");
                    var passwordControl = loginForm.Select("#passwordInput");

                    if (!loginControl.Exists || !passwordControl.Exists)
                    {
                        var msg = "Login form or credential input not found. Browser HTML:" + browser.CurrentHtml;
                        Logger.Error(() => msg);
                        await TrackingEventHelper.TrackActivityAsync(LogMsgHdr + msg).ConfigureAwait(false);
                        return false;
                    }

                    loginControl.Value = empNumber + "@members.example";
                    passwordControl.Value = dalvinorPassword;

                    await ExecuteWithResilienceAsync(() =>
                    {
                        loginForm.SubmitForm();
                        ThrowIfBrowserHasError(browser);
                        return Task.CompletedTask;
                    }).ConfigureAwait(continueOnCapturedContext: false);
                    
                    if (browser.ContainsText("Incorrect user ID or password."))
                    {
                        var msg = "Incorrect user ID or password.";
                        Logger.Info(() => msg);
                        await TrackingEventHelper.TrackActivityAsync(LogMsgHdr + msg).ConfigureAwait(false);
                        return false;
                    }
                }
                else
                {
                    Logger.Debug(() => "Login form not found. Skipping to next step.");
                }

                var hiddenForm = browser.Find("form", new { id = "hiddenform" });
                if (hiddenForm.Exists)
                {
                    await ExecuteWithResilienceAsync(() =>
                    {
                        hiddenForm.SubmitForm();
                        ThrowIfBrowserHasError(browser);
                        return Task.CompletedTask;
                    }).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    var msg = "ADFS hidden form not found! Browser HTML:" + browser.CurrentHtml;
                    Logger.Error(() => msg);
                    await TrackingEventHelper.TrackActivityAsync(LogMsgHdr + msg).ConfigureAwait(false);
                    return false;
                }

                if (browser.Cookies.GetDnnCookie() != null)
                {
                    Logger.Info(() => "Authentication with DNN site succeeded.");
                    return true;
                }
                else
                {
                    var msg = "Authentication with DNN site failed. Browser HTML:" + browser.CurrentHtml;
                    Logger.Error(() => msg);
                    await TrackingEventHelper.TrackActivityAsync(LogMsgHdr + msg).ConfigureAwait(false);
                    return false;
                }
            }
            catch (OperationCanceledException)
            {
                var msg = "Timeout authenticating with DNN site.";
                Logger.Debug(() => msg);
                await TrackingEventHelper.TrackActivityAsync(LogMsgHdr + msg).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                var msg = $"Error authenticating with DNN site: {ex.Message}";
                Logger.Error(() => msg);
                await TrackingEventHelper.TrackActivityAsync(LogMsgHdr + msg).ConfigureAwait(false);
            }

            return false;
        }
        
        private async Task ExecuteWithResilienceAsync(Func<Task> work)
        {
            await ResiliencePolicyRegistry
                .Instance
                .GetStandardHttpResilienceVoid()
                .ExecuteAsync(() => work())
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        internal static void ThrowIfBrowserHasError(Browser browser)
        {
            if (browser.LastWebException != null)
            {
                throw browser.LastWebException;
            }
        }
    }
}

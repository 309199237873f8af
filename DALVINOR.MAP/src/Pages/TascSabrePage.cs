using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    /// <summary>
    /// Base of the pages that browse the TASC/Sabre site: they need the member's DECS token, asked
    /// for under the given cookie session so the site's cookies land in it; the web views get them.
    /// </summary>
    public class TascSabrePage : ContentPage
    {
        /// <summary>
        /// False when no token could be had; the user has then been told why and the page closed.
        /// </summary>
        protected async Task<bool> AcquireSabreAccessTokenAsync(CookieContainer cookieContainer)
        {
            var account = await App.AccountRepo.GetAsync(App.AccountId);
            var token = await new TokenService().GetTascDecsTokenAsync(account.EmployeeNumber, account.DalvinorPassword,
                account.EmployeeNumber, account.DecPassword, cookieContainer);
            if (!token.IsError)
            {
                await DependencyService.Get<IWebHelper>().SetCookieAsync(Constants.TascCookieUri, cookieContainer.GetCookies(Constants.TascCookieUri).Cast<Cookie>());
                return true;
            }

            await DisplayAlert("ERROR", token.Error, "OK");
            await Navigation.PopAsync();
            return false;
        }
    }
}

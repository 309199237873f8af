using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace DALVINOR.MAP.Helpers
{
    public static class DiagnosticHelper
    {
        public static async Task SetUserIdToLog(bool forceServerCheck = false)
        {
            string userId = null;

            try
            {
                if (!forceServerCheck)
                {
                    userId = await GetGuidUserIDFromAccount();
                }

                if (userId == null)
                {
                    IUserService userService = new UserService();
                    userId = await userService.GetUserID(new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);
                    
                    if (userId != null)
                    {
                        await UpdateAccountWithGuidID(userId);
                    }
                }

                if (userId != null)
                {
                    AppCenter.SetUserId(userId);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private static async Task<string> GetGuidUserIDFromAccount()
        {   
            Account account = await App.AccountRepo.GetAsync(App.AccountId);
            return account?.GuidId;
        }

        private static async Task UpdateAccountWithGuidID(string userID)
        {
            Account account = await App.AccountRepo.GetAsync(App.AccountId);
            if (account != null)
            {
                account.GuidId = userID;
                await App.AccountRepo.UpdateAsync(account);
            }
        }
    }

}

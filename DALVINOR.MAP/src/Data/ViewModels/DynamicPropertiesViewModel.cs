/*
 * Keeps the app-wide dynamic property set in App.DynamicProperties current through a lazily
 * created singleton. When connected and the cached set is missing or older than the refresh
 * timeout, it fetches from the network service and saves a usable result to the local repository.
 * In every other case it rebuilds the set from the repository, or from defaults when that is
 * empty. A flag makes a call return at once while another fetch is running.
 * GetLatestDynamicPropertySet reloads the same way when the in-memory list is empty, then returns
 * its last entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Infrastructure.Services;

using Microsoft.AppCenter.Crashes;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class DynamicPropertiesViewModel
    {
        private static DynamicPropertiesViewModel _instance;
        private bool _dynamicRequestIsInProgress;
        private IDynamicServices _dynamicServices;

        public static DynamicPropertiesViewModel Instance
        {
            get { return _instance ?? (_instance = new DynamicPropertiesViewModel()); }
        }


        public async Task GetDynamicPropertiesAsync(CancellationToken cancellationToken,
            bool saveToDo = true)
        {
            // Returns without touching App.DynamicProperties, so the caller sees whatever state is
            // already there.
            if (_dynamicRequestIsInProgress)
            {
                return;
            }

            if (App.IsConnected)
            {
                if (App.DynamicProperties == null || DateTime.UtcNow - App.DynamicPropertiesRefreshTimeStamp >= ConstantNetworkSettings.GeneralRefreshTimeout)
                {
                    this._dynamicServices = this._dynamicServices ?? new DynamicServices();

                    // Set before the await so that overlapping calls return early; it is cleared
                    // on both the success path and the fall-through path.
                    this._dynamicRequestIsInProgress = true;
                    DynamicPropertyResponse response = await this._dynamicServices.GetDynamicPropertiesAsync(cancellationToken);

                    // A response counts as usable only if it is non-null, has status code 10 and
                    // has a non-empty list, and the timestamp advances only then.
                    if (response != null && response.StatusCode == 10 && response.ObjectList.IsNotNullOrEmpty())
                    {
                        App.DynamicPropertiesRefreshTimeStamp = DateTime.UtcNow;

                        if (saveToDo)
                        {
                            try
                            {
                                // Old rows are deleted first so that the table holds only this
                                // response's list.
                                await App.DynamicPropertyRepo.DeleteAllAsync();
                                await App.DynamicPropertyRepo.ExecuteSafeAsync(async () =>
                                {
                                    return await App.DynamicPropertyRepo.InsertAllAsync(response.ObjectList);
                                }, "GetDynamicPropertiesAsync");
                                // On a successful save, the new set replaces the in-memory one and
                                // the repository reload below is skipped.
                                App.DynamicProperties = response;
                                this._dynamicRequestIsInProgress = false;
                                return;
                            }
                            catch (Exception exc)
                            {
                                // The error is logged and execution falls through to the reload,
                                // which may find an emptied table and use defaults.
                                Crashes.TrackError(exc);
                            }
                        }
                    }

                    this._dynamicRequestIsInProgress = false;
                }
            }

            // Reached when offline, when the cache is still fresh, when the fetch is unusable,
            // when saveToDo is false (the fetched data is discarded), or when the save throws.
            List<DynamicProperty> list = await App.DynamicPropertyRepo.AllAsync();

            App.DynamicProperties = new DynamicPropertyResponse()
            {
                StatusCode = 10,
                ObjectList = list.IsNotNullOrEmpty() ? list : DynamicProperty.GetDefault()
            };
        }


        public async Task<DynamicProperty> GetLatestDynamicPropertySet()
        {
            // Reloads only when the set is missing or its list is null or empty.
            if (App.DynamicProperties == null || App.DynamicProperties?.ObjectList == null || App.DynamicProperties.ObjectList.Count < 1)
            {
                List<DynamicProperty> list = await App.DynamicPropertyRepo.AllAsync();

                App.DynamicProperties = new DynamicPropertyResponse()
                {
                    StatusCode = 10,
                    ObjectList = list.IsNotNullOrEmpty() ? list : DynamicProperty.GetDefault()
                };
            }

            return App.DynamicProperties.ObjectList.LastOrDefault();
        }
    }
}

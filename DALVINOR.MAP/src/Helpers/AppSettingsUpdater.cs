/*
 * Runs one-time settings and data migrations after an app update. RunSettingsChangesAsync reads
 * the last saved version and build, picks each handler whose key version is at or above it, awaits
 * them oldest first, and then stores the current build string. The handlers change general
 * settings, click counts, notification settings and notification registrations, and most of them
 * set the ShouldRegisterForNotifications flag. Every handler except the 2.7.0 one catches and
 * reports its own exceptions, so one failing step does not stop later steps or the saving of the
 * new version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public class AppSettingsUpdater
    {
        private readonly INativeHelper _nativeHelper;
        private readonly ISingletonRepository<GeneralSettings> _generalSettingsRepo;
        private readonly ISettingsImplementation _settingsImplementation;

        /// <summary>
        /// Resolves the native helper and the settings store from the Xamarin.Forms
        /// DependencyService, and uses the general settings singleton repository.
        /// </summary>
        public AppSettingsUpdater() :
            this(Xamarin.Forms.DependencyService.Get<INativeHelper>(),
                GeneralSettingsRepository.Instance,
                DependencyService.Get<ISettingsImplementation>())
        {

        }

        public AppSettingsUpdater(INativeHelper nativeHelper,
            ISingletonRepository<GeneralSettings> generalSettingsRepo,
            ISettingsImplementation settingsImplementation)
        {
            _nativeHelper = nativeHelper;
            _generalSettingsRepo = generalSettingsRepo;
            _settingsImplementation = settingsImplementation;
        }

        public async Task RunSettingsChangesAsync()
        {
            // Maps each migration's target version to its handler. The steps are sorted before
            // they run, so the dictionary's order does not matter.
            var versionsToValidate = new Dictionary<Version, Func<Task>>
            {
                {new Version(2, 0, 16, 164), Handle2016164Async},
                {new Version(2, 0, 26, 184), Handle2026184Async},
                {new Version(2, 0, 31, 190), Handle2031190Async},
                {new Version(2, 0, 32, 191), Handle2032191Async},
                {new Version(2, 3, 2), Handle_2_3_2_Async},
                {new Version(2, 7, 0), Handle_2_7_0_Async},
            };

            // An empty default means no version was ever saved. Below, that becomes version 1.0,
            // so every step runs.
            var lastSavedSettingVersionBuild = _settingsImplementation.GetValueOrDefault("LastSavedVersionAndBuild", "");
            var currentVersionBuild = _nativeHelper.GetBuildNumber();

            var splits = lastSavedSettingVersionBuild.Replace('_', '-').Split('-');
            if (splits.Length > 1)
            {
                lastSavedSettingVersionBuild = splits[0] + "." + splits[splits.Length - 1];
            }

            // Version parsing throws on a malformed string, and this method has no catch, so that
            // exception reaches the caller.
            var lastSavedVersion = lastSavedSettingVersionBuild.Length < 1 ? 
                new Version(1, 0) : new Version(lastSavedSettingVersionBuild.Replace('-', '.'));

            var versionsToRun = new List<KeyValuePair<Version, Func<Task>>>();
            foreach (var item in versionsToValidate)
            {
                if (lastSavedVersion.CompareTo(item.Key) < 1)
                {
                    versionsToRun.Add(item);
                }
            }

            if (versionsToRun.Count > 0)
            {
                // Ascending order applies the steps oldest first, so a later step can overwrite
                // values that an earlier one set.
                foreach (var versionResult in versionsToRun.OrderBy(ver => ver.Key))
                {
                    await versionResult.Value.Invoke();
                }

                // Track the upgrade
                await TrackingEventHelper.TrackActivityAsync($"App updated to version {currentVersionBuild}");
            }

            // The current build string is stored as is and normalized on the next run. It is
            // written only when it differs from the normalized saved string.
            if (lastSavedSettingVersionBuild != currentVersionBuild)
            {
                _settingsImplementation.AddOrUpdateValue("LastSavedVersionAndBuild", currentVersionBuild);
            }
        }

        /// <summary>
        /// Enables hotel transport surveys with a 10-minute remind-later delay and asks for
        /// notification registration.
        /// </summary>
        private async Task Handle2016164Async()
        {
            try
            {
                await _generalSettingsRepo.UpdateAsync(s =>
                {
                    s.EnableHotelTransportSurveys = true;
                    s.HotelSurveyRemindLaterMinutes = 10;
                });
                _settingsImplementation.AddOrUpdateValue("ShouldRegisterForNotifications", true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async Task Handle2026184Async()
        {
            try
            {
                // Sets the Section6Page click count to 999999. It updates the existing row, or
                // inserts one when no row has that type.
                var clickedIcon = await App.ClickCountRepo.GetAsync(icon => icon.Type == "DALVINOR.MAP.Pages.Section6Page");
                if (clickedIcon != null)
                {
                    clickedIcon.Count = 999999;
                    await App.ClickCountRepo.ExecuteSafeAsync(async () => await App.ClickCountRepo.UpdateAsync(clickedIcon));
                }
                else
                {
                    //Click Count Insert
                    await App.ClickCountRepo.ExecuteSafeAsync(
                        async () =>
                            await App.ClickCountRepo.InsertAsync(new ClickCount
                            { Type = "DALVINOR.MAP.Pages.Section6Page", Count = 999999 }));
                }

                // Turns on broadcast notifications, including showing them outside the app.
                await App.NotificationSettingsRepo.UpdateAsync(s =>
                {
                    s.BroadcastNotificationsEnabled = true;
                    s.ShowBroadcastNotificationsOutsideApp = true;
                });
                _settingsImplementation.AddOrUpdateValue("ShouldRegisterForNotifications", true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async Task Handle2031190Async()
        {
            try
            {
                // Sets the registration flag only when no locally stored registration has the
                // Remote type.
                var res = await App.AzureNotificationRegistrationRepo.GetAsync(reg => reg.RegistrationType == "Remote");
                if (res == null)
                {
                    _settingsImplementation.AddOrUpdateValue("ShouldRegisterForNotifications", true);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async Task Handle2032191Async()
        {
            try
            {
                //Click Count update/insert type='Section6Page'
                var seciont6IconClicks = await App.ClickCountRepo.GetAsync(icon => icon.Type == "DALVINOR.MAP.Pages.Section6Page");
                if (seciont6IconClicks != null)
                {
                    seciont6IconClicks.Count = 999999;
                    await App.ClickCountRepo.ExecuteSafeAsync(async () => await App.ClickCountRepo.UpdateAsync(seciont6IconClicks));
                }
                else
                {
                    //Click Count Insert
                    await App.ClickCountRepo.ExecuteSafeAsync(
                        async () =>
                            await App.ClickCountRepo.InsertAsync(new ClickCount
                            { Type = "DALVINOR.MAP.Pages.Section6Page", Count = 999999 }));
                }

                //ClickCount update/insert type= 'DALVINOR.MAP.Pages.OperationalReportPage'
                var operationalReportIconClicks = await App.ClickCountRepo.GetAsync(icon => icon.Type == "DALVINOR.MAP.Pages.OperationalReportPage");
                if (operationalReportIconClicks != null)
                {
                    operationalReportIconClicks.Count = 888888;
                    await App.ClickCountRepo.ExecuteSafeAsync(async () => await App.ClickCountRepo.UpdateAsync(operationalReportIconClicks));
                }
                else
                {
                    //Click Count Insert
                    await App.ClickCountRepo.ExecuteSafeAsync(
                        async () =>
                            await App.ClickCountRepo.InsertAsync(new ClickCount
                            { Type = "DALVINOR.MAP.Pages.OperationalReportPage", Count = 888888 }));
                }

                await App.NotificationSettingsRepo.UpdateAsync(s =>
                {
                    s.BroadcastNotificationsEnabled = true;
                    s.ShowBroadcastNotificationsOutsideApp = true;
                });
                _settingsImplementation.AddOrUpdateValue("ShouldRegisterForNotifications", true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async Task Handle_2_3_2_Async()
        {
            try
            {
                // Finds stored Control registrations whose tags contain hotelsurvey.
                var regToDelete = await App.AzureNotificationRegistrationRepo
                    .AsQueryable()
                    .Where(x => x.RegistrationType == "Control"
                        && x.RegistrationTags.Contains("hotelsurvey"))
                    .ToListAsync();

                if (regToDelete.Any())
                {
                    var idsToDelete = regToDelete.Select(x => x.RegistrationId);
                    // The request timeout bounds the remote unregister. If it throws or is
                    // cancelled, the catch below skips the local deletes and the registration
                    // flag.
                    using (var cts = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout))
                    {
                        await new NotificationServices().UnregisterNotificationInstallAsync(idsToDelete,
                            regIdNotFoundDelegate: null,
                            cancellationToken: cts.Token);
                    }

                    foreach (var item in regToDelete)
                    {
                        await App.AzureNotificationRegistrationRepo.DeleteAsync(item);
                    }
                    _settingsImplementation.AddOrUpdateValue("ShouldRegisterForNotifications", true);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Unlike the other steps, this one has no try/catch, so a failure here propagates out of
        /// RunSettingsChangesAsync. Task.CompletedTask only keeps the async signature.
        /// </summary>
        private async Task Handle_2_7_0_Async()
        {
            _settingsImplementation.AddOrUpdateValue("ShouldRegisterForNotifications", true);
            await Task.CompletedTask;
        }
    }
}

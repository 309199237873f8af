/*
 * Builds the list of hotel and transport survey subscriptions shown to the user and handles
 * deleting one entry or all of them. Loading merges answered surveys with finished surveys whose
 * departure is within the last 90 days, sorted newest first. Each delete removes the stored record
 * and the remote notification, drops the matching entry from the app's displayed surveys, and
 * records a canceled-notification row once per notification id. Both delete handlers work on the
 * list from the last load, and every handler reports errors to crash tracking and swallows them.
 */
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class HotelSurveySubscriptionListViewModel : ViewModelBase
    {
        private readonly INotificationHelper _notificationHelper;
        private ObservableCollection<HotelTransportAnsweredSurvey> _subscriptions;
        public ObservableCollection<HotelTransportAnsweredSurvey> Subscriptions {
            // Creates an empty collection on first read so bindings never see null; the setter
            // raises a change only when a different instance is assigned.
            get => _subscriptions ?? (_subscriptions = new ObservableCollection<HotelTransportAnsweredSurvey>());
            set {
                if (_subscriptions != value) {
                    _subscriptions = value;
                    OnPropertyChanged(nameof(Subscriptions));
                }
            }
        }

        public Command<HotelTransportAnsweredSurvey> DeleteSurveyCommand { get; }
        public Command<HotelTransportAnsweredSurvey> DeleteAllSurveysCommand { get; }

        public HotelSurveySubscriptionListViewModel() {
            _notificationHelper = DependencyService.Get<INotificationHelper>();
            DeleteSurveyCommand = new Command<HotelTransportAnsweredSurvey>(async (HotelTransportAnsweredSurvey survey) => await DeleteSurveyTappedAsync(survey));
            // The command parameter is ignored; the handler deletes every stored survey whatever
            // item was tapped.
            DeleteAllSurveysCommand = new Command<HotelTransportAnsweredSurvey>(async (HotelTransportAnsweredSurvey survey) => await DeleteAllSurveysTappedAsync());
        }
        
        /// <summary>
        /// Async method that retrieves all the answered hotel/transportation surveys
        /// </summary>
        public async Task GetAllAnsweredSurveysAsync() {
            try {
                List<HotelTransportAnsweredSurvey> surveys = await App.HotelTransAnsweredSurveyRepo.AllAsync();
                // The cutoff is local midnight 90 days back, and the comparison is inclusive: a
                // departure exactly 90 days ago is kept, one 91 days ago is not.
                DateTime cutOffDate = DateTime.Now.Date.AddDays(-90);
                //Select all surveys, where the DepartureDate isn't older than 90 days
                List<HotelTransportFinishedSurvey> finishedSurveys = await App.HotelTransFinishedSurveyRepo.GetAsync<DateTime>((HotelTransportFinishedSurvey surv) => surv.DepartureDate >= cutOffDate);

                //Map the finished survey objects to the HotelTransportAnsweredSurvey objects and combine the lists
                if (GeneralExtensions.IsNotNullOrEmpty(finishedSurveys)) {
                    foreach(HotelTransportFinishedSurvey s in finishedSurveys) {
                        // Mapped entries leave Id at its default of 0, which is how the delete
                        // handler later tells finished surveys apart from answered ones.
                        surveys.Add(new HotelTransportAnsweredSurvey {
                            HotelNameAnswer = s.HotelName,
                            CityCodeAnswer = s.CityCode,
                            DepartureDateTime = s.DepartureDate,
                            LayoverDateAnswer = s.LayoverDateAnswer,
                            Status = HotelTransportAnsweredSurvey.HotelTransSurveyStatus.Sent
                        });
                    }
                }

                // Replaces the whole collection with a new sorted instance and raises the change
                // by hand, because assigning the backing field skips the property setter.
                _subscriptions = new ObservableCollection<HotelTransportAnsweredSurvey>(surveys.OrderByDescending(surv => surv.DepartureDateTime));
                OnPropertyChanged(nameof(Subscriptions));
            }
            catch (Exception ex) {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Async method to handle a deletion of a survey subscription.
        /// </summary>
        /// <param name="survey">Survey.</param>
        async Task DeleteSurveyTappedAsync(HotelTransportAnsweredSurvey survey) {
            try {
                // Finished-survey entries have Id 0, so they are matched by departure date and
                // time instead; if two entries share a departure, the first one in the list is
                // taken.
                var listSurvey = survey.Id == 0 ? _subscriptions.FirstOrDefault(surv => surv.DepartureDateTime == survey.DepartureDateTime) : _subscriptions.FirstOrDefault(surv => surv.Id == survey.Id);
                int? notifId = null;
                if (listSurvey == null)
                    return;

                if (listSurvey.Id == 0) { //finished survey
                    // Looks the stored finished record up again by departure date, since the list
                    // entry is only a mapped copy and has no stored key.
                    var finishedSurvey = await App.HotelTransFinishedSurveyRepo.GetAsync((HotelTransportFinishedSurvey surv) => surv.DepartureDate == survey.DepartureDateTime);
                    await App.HotelTransFinishedSurveyRepo.DeleteAsync(finishedSurvey);
                    notifId = finishedSurvey.NotificationId;
                }
                else { //Answered survey
                    // Cancel notification
                    Device.BeginInvokeOnMainThread(() => {
                        // The local scheduled notification is keyed by the "Hotel" tag and the
                        // survey id. It is posted to the main thread without being awaited, so the
                        // storage delete below proceeds right away.
                        _notificationHelper.CancelScheduledNotification("Hotel", listSurvey.Id);
                    });
                    await App.HotelTransAnsweredSurveyRepo.DeleteAsync(listSurvey);
                    notifId = listSurvey.NotificationId;
                }

                // All follow-up steps run only when the deleted survey carried a notification id.
                if (notifId.HasValue) {
                    await HotelTransportSurveyViewModel.DeleteHotelSurveyRemoteNotificationAsync(notifId);
                    var tmp = App.CurrentlyDisplayedSurveys.FirstOrDefault(x => x.NotificationId == notifId);
                    if (tmp != null)
                        App.CurrentlyDisplayedSurveys.Remove(tmp);

                    // Only the first cancellation of an id logs a tracking event, stores a
                    // canceled row and triggers processing of pending canceled surveys; a repeat
                    // delete of the same id skips all three.
                    var anyCanceled = await App.HotelTransSurveyCanceledNotifRepo.AnyAsync(x => x.NotificationId == notifId.Value);
                    if (!anyCanceled) {
                        await Helpers.TrackingEventHelper.SaveTrackingEventAsync("HotelSurveyPage", Constants.TrackingEvent.Element.HotelSurveyPageLoaded, ElementType.PageLoad,$"Survey notification cancelled. - ID:{notifId.Value}");
                        await App.HotelTransSurveyCanceledNotifRepo.InsertAsync(new HotelTransportSurveyCanceledNotification { NotificationId = notifId.Value});
                        await HotelTransportSurveyViewModel.Instance.ProcessPendingHotelTransCanceledSurveysAsync();
                    }
                }

                // The entry is removed from the list only after the storage and notification steps
                // succeed; an exception before this point leaves it visible.
                _subscriptions.Remove(listSurvey);
                OnPropertyChanged(nameof(Subscriptions));
            }
            catch (Exception ex) {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Async method that deletes all surveys at once.
        /// </summary>
        async Task DeleteAllSurveysTappedAsync() {
            try {
                // Notification ids from both repositories are gathered before their bulk deletes,
                // because the records are gone afterwards.
                List<int> notifsToCancel = new List<int>();

                // Each queued callback captures its own loop variable, so every scheduled
                // cancellation uses the id of its own survey.
                foreach (var survey in await App.HotelTransAnsweredSurveyRepo.AllAsync()) {
                   if(survey.NotificationId.HasValue)
                        notifsToCancel.Add(survey.NotificationId.Value);
                    // Cancel notification
                    Device.BeginInvokeOnMainThread(() => _notificationHelper.CancelScheduledNotification("Hotel", survey.Id));
                }
                await App.HotelTransAnsweredSurveyRepo.DeleteAllAsync();

                foreach (var survey in await App.HotelTransFinishedSurveyRepo.AllAsync()) {
                    if (survey.NotificationId.HasValue)
                        notifsToCancel.Add(survey.NotificationId.Value);
                }
                await App.HotelTransFinishedSurveyRepo.DeleteAllAsync();

                // Applies the same per-id steps as the single delete. A duplicate id in the list
                // finds the canceled row stored by its first pass and skips the insert.
                foreach (int notifId in notifsToCancel) {
                    await HotelTransportSurveyViewModel.DeleteHotelSurveyRemoteNotificationAsync(notifId);
                    var notif = App.CurrentlyDisplayedSurveys.FirstOrDefault(x => x.NotificationId == notifId);
                    if (notif != null)
                        App.CurrentlyDisplayedSurveys.Remove(notif); 

                    var anyCanceled = await App.HotelTransSurveyCanceledNotifRepo.AnyAsync(x => x.NotificationId == notifId);
                    if (!anyCanceled) {
                        await Helpers.TrackingEventHelper.SaveTrackingEventAsync("HotelSurveyPage", Constants.TrackingEvent.Element.HotelSurveyPageLoaded, ElementType.PageLoad,$"Survey notification cancelled. - ID:{notifId}");
                        await App.HotelTransSurveyCanceledNotifRepo.InsertAsync(new HotelTransportSurveyCanceledNotification { NotificationId = notifId});
                    }
                }

                // Pending canceled surveys are processed once after the loop rather than once per
                // id, and not at all when no survey had a notification id.
                if (notifsToCancel.Any())
                    await HotelTransportSurveyViewModel.Instance.ProcessPendingHotelTransCanceledSurveysAsync();

                // The in-memory list is cleared only after every step succeeds; on an exception it
                // keeps its entries even though some storage may already be deleted.
                _subscriptions.Clear();
                OnPropertyChanged(nameof(Subscriptions));
            }
            catch (Exception ex) {
                Crashes.TrackError(ex);
            }
        }
    }
}

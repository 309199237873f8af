/*
 * Records analytics events in a local repository and uploads them in batches.
 * SaveTrackingEventAsync, SaveTrackingEventsAsync and TrackActivityAsync add rows, and
 * GetTrackingElementStyleId builds element ids for those events. SendTrackingEventsAsync sends
 * every stored row and deletes them only after the service reports success. Saving and sending
 * each have their own static flag, so a call made while another call of the same kind is running
 * returns without doing anything.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace DALVINOR.MAP.Helpers
{
    //used to save and send Tracking Events-analytics
    public static class TrackingEventHelper
    {
        #region "Properties"

        /// <summary>
        /// Shared by both save methods: while either one is writing, further save calls return at
        /// once and their events are not stored.
        /// </summary>
        private static bool IsInProgress { get; set; } //to track status
        /// <summary>
        /// Kept separate from IsInProgress, so an upload can run while events are being saved.
        /// </summary>
        private static bool IsSendingDataInProgress { get; set; } //to track status
        #endregion

        #region "Methods"

        /// <summary>
        /// Used to save Tracking Information
        /// </summary>
        public static async Task SaveTrackingEventAsync(string pageName, string elementName, ElementType typeName, string custom = null)
        {
            if (IsInProgress)
                return;

            IsInProgress = true;
            try
            {
                // Type stores the enum name as text, the same form SaveTrackingEventsAsync takes
                // from its input.
                TrackingEvent trackingEvent = new TrackingEvent()
                {
                    Timestamp = DateTime.UtcNow,
                    Type = Enum.GetName(typeof(ElementType), typeName),
                    Guid = Guid.NewGuid().ToString(),
                    ElementName = elementName,
                    Custom = custom,
                    PageName = pageName
                    //Id (Identity) not included
                };

                await TrackingEventRepository.Instance.InsertAsync(trackingEvent);
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
            finally { IsInProgress = false; }
        }

        /// <summary>
        /// Used to save Tracking Information for multiple elements of a page
        /// </summary>
        public static async Task SaveTrackingEventsAsync(string pageName, List<string[]> elementInfos)
        {
            if (IsInProgress)
                return;

            IsInProgress = true;

            List<TrackingEvent> trackingEvents = new List<TrackingEvent>();

            // Each array must hold the element name at index 0 and the type text at index 1; an
            // empty list inserts an empty batch.
            foreach (var elementInfo in elementInfos)
            {
                trackingEvents.Add(new TrackingEvent()
                {
                    Timestamp = DateTime.UtcNow,
                    Type = elementInfo[1],
                    Guid = Guid.NewGuid().ToString(),
                    ElementName = elementInfo[0],
                    // No info needed for any but button presses
                    PageName = pageName
                    //Id (Identity) not included
                });
            }

            try
            {
                // All events are written in a single InsertAllAsync call.
                await TrackingEventRepository.Instance.InsertAllAsync(trackingEvents);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsInProgress = false;
            }
        }

        /// <summary>
        /// Determines the appropriate element style id to be distinguish two item list entries that have colliding ElementId's
        /// (i.e., buttons and main menu items both have ElementId's of 1-7)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="typeName"></param>
        /// <returns>modified system generateId with a distinguishing appended letter</returns>
        public static string GetTrackingElementStyleId(string name, ElementType typeName, string description = "")
        {
            // Builds typeName, an underscore and a number: menu names map to 1–7, or to 8–15 with
            // description "refresh"; e.g. Crew Info as a Page with refresh gives Page_10.
            var styleId = typeName.ToString() + "_";
            switch (name)
            {
                // HI3/HI5 has no plain number, so without "refresh" it gets only the prefix, the
                // same as any unlisted name.
                case "HI3/HI5":
                    // description must not be null for the listed names, because Equals is called
                    // on it.
                    if (description.Equals("refresh"))
                        styleId += "8";
                    break;
                case "Flight Plan":
                    if (description.Equals("refresh"))
                        styleId += "9";
                    else
                        styleId += "1";
                    break;
                case "Crew Info":
                    if (description.Equals("refresh"))
                        styleId += "10";
                    else
                        styleId += "2";
                    break;
                case "TPS":
                    if (description.Equals("refresh"))
                        styleId += "11";
                    else
                        styleId += "3";
                    break;
                case "MEL":
                    if (description.Equals("refresh"))
                        styleId += "12";
                    else
                        styleId += "4";
                    break;
                case "Weather":
                    if (description.Equals("refresh"))
                        styleId += "13";
                    else
                        styleId += "5";
                    break;
                case "Passenger Load/Info":
                    if (description.Equals("refresh"))
                        styleId += "14";
                    else
                        styleId += "6";
                    break;
                case "Hotel":
                    if (description.Equals("refresh"))
                        styleId += "15";
                    else
                        styleId += "7";
                    break;
                default:
                    break;
            }
            return styleId;
        }

        public static async Task SendTrackingEventsAsync()
        {
            if (IsSendingDataInProgress)
                return;

            IsSendingDataInProgress = true;

            try
            {
                // Reads every stored event, including those saved since the last send.
                IEnumerable<TrackingEvent> trackingEvents = await TrackingEventRepository.Instance.AllAsync();
                ITrackingEventServices trackingEventServices = new TrackingEventServices();

                if (trackingEvents.Any())
                {
                    if (await trackingEventServices.SendAnalyticsDataAsync(trackingEvents))
                    {
                        // Only the events just sent are deleted, so rows saved during the upload
                        // stay for the next send; on failure nothing is deleted and the next call
                        // sends them again.
                        await ((IGenericRepository<TrackingEvent>)TrackingEventRepository.Instance).DeleteAllAsync(trackingEvents);
                        // The time of the last successful send is stored in UTC under
                        // TrackingEventLastSentDateTime.
                        App.SettingsInstance.AddOrUpdateValue("TrackingEventLastSentDateTime", DateTime.UtcNow);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsSendingDataInProgress = false;
            }
        }
        public async static Task TrackActivityAsync(string message)
        {
            // Stores the message as the Custom field of a Page event under the activity constants;
            // like any save, it is dropped if another save is already running.
            await SaveTrackingEventAsync(Constants.TrackingEvent.Page.ActivityTracking, Constants.TrackingEvent.Element.ActivityTracking, ElementType.Page, message);
        }

        #endregion
    }
}

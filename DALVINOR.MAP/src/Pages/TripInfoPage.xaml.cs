/*
 * Displays trip information as a vertical list of collapsible sections. For each section the
 * active profile enables, CreateAllPanels appends a header FlightPanel directly followed by a
 * FlightDataPanel whose web view holds that section's HTML. OnAppearing loads data, either from
 * saved history or through the view model, then builds the panels and saves a history snapshot.
 * RunRefreshAsync and RefreshAsync re-fetch everything and rebuild the whole visual tree, while a
 * header's refresh icon re-fetches one section in place. Tapping a header calls AnimatePanel,
 * which finds panels by their StackLayout ClassId (the type for headers, "DATA:" plus the type for
 * data) and opens one section while collapsing the rest. The loading popup wraps all page content
 * and is shown and dismissed around each of these operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.WebViews;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    public partial class TripInfoPage : ContentPage
    {
        /// <summary>
        /// Header of the section last opened further down the list on non-Android platforms;
        /// AnimatePanel compares the next tapped header's Y against it to choose the scroll offset.
        /// </summary>
        private FlightPanel _previouslyTappedFlightPanel;

        /// <summary>
        /// Message of the last successful RefreshAsync call, null until then or after a reset; the
        /// toolbar refresh and each header's refresh icon reuse it, so they re-fetch the same leg.
        /// </summary>
        private RenderMessage _latestMessage;
        /// <summary>
        /// Wraps the page content for the page's whole life; RefreshLayout swaps its PageContent
        /// rather than replacing it, so the same indicator keeps working across rebuilds.
        /// </summary>
        private readonly ActivityIndicatorPopup _loadingDialog;
        /// <summary>
        /// Root, scroll view and panel list are replaced wholesale by RefreshLayout, so code must
        /// read these fields each time instead of keeping references to them.
        /// </summary>
        private StackLayout _tripInfoRoot;
        private StackLayout _tripInfoPanels;
        private ScrollView _tripInfoScrollView;
        private readonly TripInfoViewModel _viewModel;
        private readonly TripInfoHistoryViewModel _flightHistory;

        /// <summary>
        /// Static, so it holds the type name of the most recently constructed instance; it is
        /// passed to the view model and to tracking calls.
        /// </summary>
        private static string _pageName;

        /// <summary>
        /// No panel type uses this key, so AnimatePanel called with it matches no section and
        /// collapses every data panel.
        /// </summary>
        private const string CloseAllPanelsKey = "nothing";
        private const string ResetTripToolbarText = "Reset Trip";
        
        /// <summary>
        /// Last size seen by OnSizeAllocated, used to skip repeated allocations, and the page
        /// height captured by OnSizeChanged, which sets an open section's height to 75 percent of
        /// it.
        /// </summary>
        private double _height, _width, _pageHeight;

        /// <summary>
        /// Cleared after the HI3/HI5 section is first opened on non-Android platforms, so
        /// AnimatePanel re-attaches its content only once.
        /// </summary>
        private bool _firstTimeOpeningHi3Panel = true;
        
        /// <summary>
        /// Builds the initial empty tree, a root stack holding a scroll view, and places it inside
        /// the loading popup, which becomes the page content; the panel list itself is created
        /// later in OnAppearing. The scroll view starts input-transparent on Android, the same
        /// state AnimatePanel sets when a section is open, and HI3/HI5 starts open there.
        /// </summary>
        public TripInfoPage()
        {
            InitializeComponent();

            _tripInfoRoot = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            _tripInfoScrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = ScrollOrientation.Vertical,
                InputTransparent = App.IsAndroid
            };
            _tripInfoRoot.Children.Add(_tripInfoScrollView);
            _loadingDialog = new ActivityIndicatorPopup { PageContent = _tripInfoRoot };
            _viewModel = new TripInfoViewModel();
            _flightHistory = new TripInfoHistoryViewModel();

            _latestMessage = null;

            // Bindings in child views, such as the HI3/HI5 header title, resolve against this view
            // model through the inherited binding context.
            BindingContext = _viewModel;
            _pageName = GetType().Name;
            Content = _loadingDialog;

            // The popup is shown on the main thread at once and stays up until OnAppearing
            // finishes loading.
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    _loadingDialog.ShowIndicatorPopup();
                });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and removing the handler in OnDisappearing keeps one handler per
            // visible period; the direct call captures the current height before any panels exist.
            SizeChanged += OnSizeChanged;
            OnSizeChanged(null, null);
            // Unsubscribing first guards against a second handler if the page appears again
            // without having disappeared in between.
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");
            MessagingCenter.Subscribe<string[]>(this, "WebViewAlert", strings =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A WebViewAlert payload is read as the title at index 0 and the message at
                    // index 1; a null payload only dismisses the popup.
                    if (strings != null)
                    {
                        await DisplayAlert(strings[0], strings[1], "OK");
                    }
                    _loadingDialog.DismissPopup();
                });
            });
            MessagingCenter.Unsubscribe<RenderMessage>(this, "RefreshTripInfo");
            MessagingCenter.Subscribe<RenderMessage>(this, "RefreshTripInfo", async message => { await RunRefreshAsync(message); });

            // The profile must be current before CreateAllPanels runs, because its flags decide
            // which sections exist.
            await _viewModel.RefreshCurrentProfileAsync();

            // When offline, the page stops here with the popup dismissed and no new panels built.
            if (!App.IsConnected)
            {
                await DisplayAlert("ERROR", "Unable to retrieve flight data due to detected network connectivity issues.", "OK");
                _loadingDialog.DismissPopup();
                return;
            }

            // A new panel list is built on every appearance, so panels from a previous visit are
            // discarded.
            _tripInfoPanels = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor
            };
            _tripInfoScrollView.Content = _tripInfoPanels;

            var receivedHi5 = false;

            // When the history check returns true, no network fetch is made and receivedHi5 stays
            // false, so nothing is saved again below.
            var receivedAllMessages = await _viewModel.CheckMyFlightHistoryAsync();

            if (!receivedAllMessages)
            {
                receivedHi5 = await _viewModel.GetTripInfoAsync(_pageName, null);
            }

            CreateAllPanels();
            // Run again now that panels exist; on Android phones this collapses every data panel
            // through AnimatePanel.
            OnSizeChanged(null, null);

            // A snapshot is saved only when this visit fetched data successfully and the view
            // model's ReceivedHi5 flag is false.
            if (!receivedAllMessages && receivedHi5 && !_viewModel.ReceivedHi5)
            {
                await _flightHistory.SaveFlightDataAsync(GetFlightDataToSave());
            }

            Device.BeginInvokeOnMainThread(() => _loadingDialog.DismissPopup());
        }

        /// <summary>
        /// Acts only when the allocated size changes; it then stretches each header and data panel
        /// to the new width and forces the list to lay out again.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width == _width && height == _height)
            {
                return;
            }

            _width = width;
            _height = height;

            if (_tripInfoPanels != null)
            {
                // Every child is a FlightPanel or a FlightDataPanel, both of which derive from
                // ContentView, so this cast holds for the panels built by CreateAllPanels.
                foreach (ContentView fp in _tripInfoPanels.Children)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        fp.WidthRequest = width;
                    });
                }
                Device.BeginInvokeOnMainThread(() => _tripInfoPanels.ForceLayout());
            }
        }

        /// <summary>
        /// Undoes the OnAppearing subscriptions and hides the popup in case a load or animation was
        /// still showing it.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SizeChanged -= OnSizeChanged;
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");
            MessagingCenter.Unsubscribe<RenderMessage>(this, "RefreshTripInfo");
            Device.BeginInvokeOnMainThread(() =>
            {
                _loadingDialog.DismissPopup();
            });
        }

        /// <summary>
        /// Stores the page height for AnimatePanel's 75 percent open height; on Android phones any
        /// size change, rotation included, collapses all sections.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            _pageHeight = Height;
            if (App.IsAndroid && App.IsPhone)
            {
                AnimatePanel(CloseAllPanelsKey);
            }
        }

        /// <summary>
        /// Records a tracking event, then re-runs the full refresh with the last successful
        /// message.
        /// </summary>
        private async void OnCompleteRefreshClicked(object sender, EventArgs e)
        {
            await TrackingEventHelper.SaveTrackingEventAsync(_pageName, "ToolbarItem_1", ElementType.ToolbarItem);
            await RunRefreshAsync(_latestMessage);
        }

        /// <summary>
        /// The header's tap callback opens or toggles the matching section; argument errors raised
        /// while animating are passed to Crashes.TrackError instead of propagating.
        /// </summary>
        private void CreatePanel(string type)
        {
            _tripInfoPanels.Children.Add(new FlightPanel(this, type, () =>
            {
                try
                {
                    AnimatePanel(type);
                }
                catch (ArgumentException ae)
                {
                    Crashes.TrackError(ae);
                }
            }));
        }

        /// <summary>
        /// Data panels carry the ClassId "DATA:" plus the type, which links each one to the header
        /// whose ClassId is the type.
        /// </summary>
        private void CreateDataPanel(string type, string data)
        {
            _tripInfoPanels.Children.Add(new FlightDataPanel(this, type, data));
        }

        /// <summary>
        /// Walks the panel list in order. Because CreateAllPanels adds each header just before its
        /// data panel, labelPanel already holds the tapped header when its data panel is reached.
        /// On Android the matching section toggles and all others collapse; on other platforms the
        /// matching section always opens and all others are hidden. Opening sets a height of 75
        /// percent of the page, for example 600 for a page 800 high, and collapsing sets 0.5.
        /// </summary>
        private void AnimatePanel(string type)
        {
            if (_tripInfoPanels == null || _tripInfoScrollView == null)
            {
                return;
            }

            FlightPanel labelPanel = null;
            Device.BeginInvokeOnMainThread(() =>
            {
                _loadingDialog.ShowIndicatorPopup();
            });
            foreach (ContentView panels in _tripInfoPanels.Children)
            {
                var panelContent = (StackLayout)panels.Content;
                if (panelContent.ClassId == type)
                {
                    labelPanel = (FlightPanel)panels;
                    continue;
                }

                // Headers of other sections are skipped; only data panels are resized.
                if (!panelContent.ClassId.Contains("DATA:"))
                {
                    continue;
                }

                var panel = (FlightDataPanel)panels;
                if (App.IsAndroid)
                {
                    // Substring(5) drops the five-character "DATA:" prefix, so "DATA:MEL" is
                    // compared as "MEL".
                    if (panelContent.ClassId.Substring(5) != type)
                    {
                        panelContent.HeightRequest = 0.5;
                        panel.IsOpen = false;
                    }
                    else
                    {
                        if (panel.IsOpen)
                        {
                            panelContent.HeightRequest = 0.5;
                            panel.IsOpen = false;
                            // While a section is open the scroll view is input-transparent;
                            // closing the section makes it take input again.
                            _tripInfoScrollView.InputTransparent = false;
                        }
                        else
                        {
                            panelContent.HeightRequest = _pageHeight * 0.75;
                            panel.IsOpen = true;
                            _tripInfoScrollView.InputTransparent = true;
                            // Scrolling is deferred by 300 ms on a background task and then
                            // marshalled back to the main thread. It aligns the header to the top,
                            // or moves to 50 units above the data panel when no header was found.
                            Task.Run(async () =>
                            {
                                await Task.Delay(300);

                                var delayed = new Action(async () =>
                                {
                                    if (labelPanel != null)
                                    {
                                        await _tripInfoScrollView.ScrollToAsync(labelPanel, ScrollToPosition.Start, true);
                                    }
                                    else
                                    {
                                        await _tripInfoScrollView.ScrollToAsync(0, panel.Y - 50, true);
                                    }
                                });
                                Device.BeginInvokeOnMainThread(delayed);
                            });
                        }
                    }
                    // Closing everything always leaves the scroll view taking input, whether or
                    // not a data panel was open.
                    if (type == CloseAllPanelsKey)
                    {
                        _tripInfoScrollView.InputTransparent = false;
                    }
                }
                else
                {
                    // Other sections are hidden as well as shrunk on this path.
                    if (panelContent.ClassId.Substring(5) != type)
                    {
                        panelContent.IsVisible = false;
                        panelContent.HeightRequest = 0.5;
                    }
                    else
                    {
                        panelContent.IsVisible = true;
                        panelContent.HeightRequest = _pageHeight * 0.75;
                        var scrollPosition = 0.0;
                        // When this header is the first one tapped, or lies below the recorded
                        // one, the offset is its Y minus the open height and it becomes the new
                        // reference. For example, Y 1400 with an open height of 600 scrolls to
                        // 800. Otherwise the offset is the header's own Y.
                        if (_previouslyTappedFlightPanel == null || labelPanel.Y > _previouslyTappedFlightPanel.Y)
                        {
                            _previouslyTappedFlightPanel = labelPanel;
                            scrollPosition = labelPanel.Y - panelContent.HeightRequest;
                        }
                        else
                        {
                            scrollPosition = labelPanel.Y;
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (labelPanel != null)
                            {
                                await _tripInfoScrollView.ScrollToAsync(0, scrollPosition, true);
                            }
                            else
                            {
                                await _tripInfoScrollView.ScrollToAsync(0, panel.Y - 50, true);
                            }
                        });

                        // The first time HI3/HI5 opens here, its content is detached and set again
                        // once, so the panel re-adds its content after the height change.
                        if (_firstTimeOpeningHi3Panel && type == "HI3/HI5")
                        {
                            var content = panel.Content;
                            panel.Content = null;
                            panel.Content = content;
                            _firstTimeOpeningHi3Panel = false;
                        }
                    }
                }
            }
            // Dismissed once all panels have been processed, pairing with the popup shown at the
            // start.
            Device.BeginInvokeOnMainThread(() =>
            {
                _loadingDialog.DismissPopup();
            });
        }

        /// <summary>
        /// Rejects the call while the view model reports a refresh in progress. After a successful
        /// refresh whose message carries a Param, a single Reset Trip toolbar item is added.
        /// Tapping it refreshes with a null message and removes the item only if that refresh
        /// succeeds.
        /// </summary>
        private async Task RunRefreshAsync(RenderMessage newMessage)
        {
            if (_viewModel.TripInfoRefreshInProgress)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("ERROR", "A flight data refresh operation seems to already be in progress.", "OK");
                });
                return;
            }

            try
            {
                if (await RefreshAsync(newMessage))
                {
                    if (newMessage?.Param != null)
                    {
                        // The text check keeps repeated refreshes from adding a second Reset Trip
                        // item.
                        if (ToolbarItems.All(toolbarItem => toolbarItem.Text != ResetTripToolbarText))
                        {
                            ToolbarItems.Add(new ToolbarItem
                            {
                                Text = ResetTripToolbarText,
                                Priority = 1,
                                Command = new CustomCommand(TGR.TripInfoResetLeg, GetType().Name, ElementType.TapGestureRecognizer, async () =>
                                {
                                    if (_viewModel.TripInfoRefreshInProgress)
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await DisplayAlert("ERROR", "A flight data refresh operation seems to already be in progress.", "OK");
                                        });
                                        return;
                                    }

                                    if (await RefreshAsync(null))
                                    {
                                        var resetToolbarItem = ToolbarItems.FirstOrDefault(item => item.Text == ResetTripToolbarText);
                                        if (resetToolbarItem != null)
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ToolbarItems.Remove(resetToolbarItem);
                                            });
                                        }
                                    }
                                })
                            });
                        }
                    }
                }
            }
            catch (ArgumentException ae)
            {
                Crashes.TrackError(ae);
            }
        }

        /// <summary>
        /// Shows the popup, fetches trip info for the given message, and rebuilds the layout
        /// whether or not the fetch succeeded. On success the message becomes _latestMessage, and a
        /// history snapshot is saved unless ReceivedHi5 is set. When offline it returns false at
        /// once without touching the layout.
        /// </summary>
        private async Task<bool> RefreshAsync(RenderMessage message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _loadingDialog.ShowIndicatorPopup();
            });
            if (!App.IsConnected)
            {
                await DisplayAlert("ERROR", "Unable to retrieve flight data due to detected network connectivity issues.", "OK");
                Device.BeginInvokeOnMainThread(() =>
                {
                    _loadingDialog.DismissPopup();
                });
                return false;
            }

            var success = await _viewModel.GetTripInfoAsync(_pageName, message);
            // The rebuild replaces every panel and the scroll view, so open sections and the
            // scroll position revert to their initial state.
            RefreshLayout();
            if (success)
            {
                _latestMessage = message;
                if (!_viewModel.ReceivedHi5)
                {
                    await _flightHistory.SaveFlightDataAsync(GetFlightDataToSave());
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                _loadingDialog.DismissPopup();
            });

            return success;
        }

        /// <summary>
        /// Creates a fresh root, scroll view and panel list, fills the list from the view model,
        /// and hands the new root to the existing loading popup; Content is then reassigned to that
        /// popup.
        /// </summary>
        private void RefreshLayout()
        {
            _tripInfoRoot = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            _tripInfoScrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = ScrollOrientation.Vertical,
                InputTransparent = App.IsAndroid
            };
            _tripInfoRoot.Children.Add(_tripInfoScrollView);
            _tripInfoPanels = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor
            };
            _tripInfoScrollView.Content = _tripInfoPanels;
            CreateAllPanels();
            _loadingDialog.PageContent = _tripInfoRoot;
            Content = _loadingDialog;
        }

        /// <summary>
        /// Snapshots every view model section for the history. Null sections are stored as empty
        /// strings, and the time is the current local time in the culture's short date and time
        /// format ("g").
        /// </summary>
        private FlightData GetFlightDataToSave()
        {
            return new FlightData
            {
                HI3 = (_viewModel.HI3 ?? string.Empty),
                HI117 = (_viewModel.HI117 ?? string.Empty),
                Hotel = (_viewModel.Hotel ?? string.Empty),
                MEL = (_viewModel.MEL ?? string.Empty),
                TPS = (_viewModel.TPS ?? string.Empty),
                WeatherArrival = (_viewModel.WeatherArrival ?? string.Empty),
                WeatherDeparture = (_viewModel.WeatherDeparture ?? string.Empty),
                CrewInfo = (_viewModel.CrewInfo ?? string.Empty),
                ForecastArrival = (_viewModel.ForecastArrival ?? string.Empty),
                ForecastDeparture = (_viewModel.ForecastDeparture ?? string.Empty),
                VolcanicAsh = (_viewModel.VolcanicAsh ?? string.Empty),
                StandbyListLoad = (_viewModel.StandbyListLoad ?? string.Empty),
                StandbyListAll = (_viewModel.StandbyListAll ?? string.Empty),
                StandbyListSpecial = (_viewModel.StandbyListSpecial ?? string.Empty),
                StandbyListArmed = (_viewModel.StandbyListArmed ?? string.Empty),
                FlightPlan = (_viewModel.FlightPlan ?? string.Empty),
                DateTime = System.DateTime.Now.ToString("g")
            };
        }

        /// <summary>
        /// Adds a header and data panel pair for each section enabled in the current profile, in a
        /// fixed order: HI3/HI5, Flight Plan, Crew Info, TPS, MEL, Weather, Passenger Load/Info,
        /// Hotel. Each header must come before its data panel, because AnimatePanel relies on that
        /// order.
        /// </summary>
        private void CreateAllPanels()
        {
            if (_viewModel.CurrentProfile.HI3)
            {
                // HI117 text is appended after a blank line only when it is non-empty.
                var hi3AndHi117 = _viewModel.HI3 ?? string.Empty;
                if (!string.IsNullOrEmpty(_viewModel.HI117))
                {
                    hi3AndHi117 += $"\n\n{_viewModel.HI117}";
                }
                CreatePanel("HI3/HI5");
                CreateDataPanel("HI3/HI5", hi3AndHi117);
            }

            if (_viewModel.CurrentProfile.FlightPlan)
            {
                CreatePanel("Flight Plan");
                CreateDataPanel("Flight Plan", _viewModel.FlightPlan ?? string.Empty);
            }

            if (_viewModel.CurrentProfile.CrewInfo)
            {
                CreatePanel("Crew Info");
                CreateDataPanel("Crew Info", _viewModel.CrewInfo ?? string.Empty);
            }

            if (_viewModel.CurrentProfile.TPS)
            {
                CreatePanel("TPS");
                CreateDataPanel("TPS", _viewModel.TPS ?? string.Empty);
            }

            if (_viewModel.CurrentProfile.MEL)
            {
                CreatePanel("MEL");
                CreateDataPanel("MEL", _viewModel.MEL ?? string.Empty);
            }

            // Weather combines up to five enabled parts, adding a blank-line separator only after
            // non-empty text. With only WeatherArrival "A" and ForecastArrival "B" enabled, the
            // result is "A\n\nB". If only WeatherDeparture is enabled and it is null, the result
            // stays null, which FlightDataPanel turns into empty text.
            if (_viewModel.CurrentProfile.WeatherDeparture || _viewModel.CurrentProfile.WeatherArrival || _viewModel.CurrentProfile.ForecastDeparture || _viewModel.CurrentProfile.ForecastArrival || _viewModel.CurrentProfile.VolcanicAsh)
            {
                var weathers = string.Empty;
                if (_viewModel.CurrentProfile.WeatherDeparture)
                {
                    weathers = _viewModel.WeatherDeparture;
                }
                if (_viewModel.CurrentProfile.WeatherArrival)
                {
                    weathers += $"{(string.IsNullOrEmpty(weathers) ? string.Empty : "\n\n")}{_viewModel.WeatherArrival}";
                }
                if (_viewModel.CurrentProfile.ForecastDeparture)
                {
                    weathers += $"{(string.IsNullOrEmpty(weathers) ? string.Empty : "\n\n")}{_viewModel.ForecastDeparture}";
                }
                if (_viewModel.CurrentProfile.ForecastArrival)
                {
                    weathers += $"{(string.IsNullOrEmpty(weathers) ? string.Empty : "\n\n")}{_viewModel.ForecastArrival}";
                }
                if (_viewModel.CurrentProfile.VolcanicAsh)
                {
                    weathers += $"{(string.IsNullOrEmpty(weathers) ? string.Empty : "\n\n")}{_viewModel.VolcanicAsh}";
                }
                CreatePanel("Weather");
                CreateDataPanel("Weather", weathers);
            }

            // Passenger data is combined the same way from the four enabled standby lists.
            if (_viewModel.CurrentProfile.StandbyListLoad || _viewModel.CurrentProfile.StandbyListAll || _viewModel.CurrentProfile.StandbyListSpecial || _viewModel.CurrentProfile.StandbyListArmed)
            {
                var standbyLists = string.Empty;
                if (_viewModel.CurrentProfile.StandbyListLoad)
                {
                    standbyLists = _viewModel.StandbyListLoad;
                }
                if (_viewModel.CurrentProfile.StandbyListAll)
                {
                    standbyLists += $"{(string.IsNullOrEmpty(standbyLists) ? string.Empty : "\n\n")}{_viewModel.StandbyListAll}";
                }
                if (_viewModel.CurrentProfile.StandbyListSpecial)
                {
                    standbyLists += $"{(string.IsNullOrEmpty(standbyLists) ? string.Empty : "\n\n")}{_viewModel.StandbyListSpecial}";
                }
                if (_viewModel.CurrentProfile.StandbyListArmed)
                {
                    standbyLists += $"{(string.IsNullOrEmpty(standbyLists) ? string.Empty : "\n\n")}{_viewModel.StandbyListArmed}";
                }
                CreatePanel("Passenger Load/Info");
                CreateDataPanel("Passenger Load/Info", standbyLists);
            }

            if (_viewModel.CurrentProfile.Hotel)
            {
                CreatePanel("Hotel");
                CreateDataPanel("Hotel", _viewModel.Hotel ?? string.Empty);
            }
        }

        /// <summary>
        /// Header row for one section: a title label and a refresh icon in a horizontal StackLayout
        /// whose ClassId is the section type. Tapping the row pulses it and invokes the callback;
        /// tapping the icon re-fetches just that section.
        /// </summary>
        private class FlightPanel : ContentView
        {
            private const double RefreshImageScale = 0.7;
            private readonly TripInfoPage _page;

            public FlightPanel(TripInfoPage page, string type, Action callback = null)
            {
                _page = page;
                var refreshImage = new Image
                {
                    Source = "refresh.png",
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.End,
                    Scale = RefreshImageScale,
                    Aspect = Aspect.AspectFill,
                    IsOpaque = true
                };

                // Tracking ids are derived from the section type, one for the refresh icon and one
                // for opening the panel.
                var refreshStyleId = TrackingEventHelper.GetTrackingElementStyleId(type, ElementType.TapGestureRecognizer, "refresh");
                var panelOpenStyleId = TrackingEventHelper.GetTrackingElementStyleId(type, ElementType.TapGestureRecognizer, "open flight panel");
                refreshImage.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new CustomCommand(refreshStyleId, page.GetType().Name, ElementType.TapGestureRecognizer, async () =>
                    {
                        try
                        {
                            // The pulse, 0.7 down to 0.5 and back, runs only when
                            // ConvertToAnimationLength yields a length and no scale animation is
                            // already running on the icon; the refresh goes ahead either way.
                            if (DisplayHelper.ConvertToAnimationLength(50, out var length))
                            {
                                if (!refreshImage.AnimationIsRunning("ScaleTo"))
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await refreshImage.ScaleTo(0.5, length, Easing.CubicInOut);
                                        await refreshImage.ScaleTo(RefreshImageScale, length, Easing.CubicInOut);
                                    });
                                }
                            }
                            // page._latestMessage is read at tap time, so the icon always uses the
                            // most recent successful message.
                            await RefreshPropertyAsync(page.GetType().Name, page._latestMessage, type);
                        }
                        catch (ArgumentException ae)
                        {
                            Crashes.TrackError(ae);
                        }
                    })
                });

                var label = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    Text = type,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    InputTransparent = true
                };
                // The HI3/HI5 title comes from the Hi3PanelTitleText binding rather than from the
                // fixed type text.
                if (type.ToLowerInvariant() == "hi3/hi5")
                {
                    label.SetBinding(Label.TextProperty, "Hi3PanelTitleText");
                }

                BackgroundColor = ConstantColors.DalvinorBlueColor;
                var stackLayout = new StackLayout
                {
                    ClassId = type,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Padding = 0,
                    Children = { label, refreshImage }
                };
                Content = stackLayout;
                // Open flag local to this header, flipped on every tap; it is kept apart from
                // FlightDataPanel.IsOpen.
                var isOpened = false;
                GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(o =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                if (DisplayHelper.ConvertToAnimationLength(50, out var panelOpenSlashCloseAnimationLength))
                                {
                                    if (!this.AnimationIsRunning("ScaleTo"))
                                    {
                                        await this.ScaleTo(0.95, panelOpenSlashCloseAnimationLength, Easing.CubicInOut);
                                        await this.ScaleTo(1, panelOpenSlashCloseAnimationLength, Easing.CubicInOut);
                                    }
                                }
                                // On Android only taps that open the section are tracked, on other
                                // platforms every tap is, and HI3/HI5 taps are never tracked here.
                                if (!isOpened || !App.IsAndroid)
                                {
                                    if (type != "HI3/HI5")
                                    {
                                        await TrackingEventHelper.SaveTrackingEventAsync(page.GetType().Name, panelOpenStyleId, ElementType.TapGestureRecognizer);
                                    }
                                }
                                isOpened = !isOpened;
                                callback?.Invoke();
                            }
                            catch (ArgumentException ae)
                            {
                                Crashes.TrackError(ae);

                            }
                        });
                    })
                });
            }

            /// <summary>
            /// Refreshes one section. Connectivity and the in-progress flag are checked before the
            /// popup is shown, so neither early return leaves it visible. It asks the view model
            /// for this type only, writes the new HTML into the matching data panel's web view, and
            /// saves a history snapshot on success unless ReceivedHi5 is set.
            /// </summary>
            private async Task RefreshPropertyAsync(string pageName, RenderMessage message, string type)
            {
                if (!App.IsConnected)
                {
                    await _page.DisplayAlert("ERROR", "Unable to retrieve flight data due to detected network connectivity issues.", "OK");
                    return;
                }

                if (_page._viewModel.TripInfoRefreshInProgress)
                {
                    await _page.DisplayAlert("ERROR", "A Trip Info data refresh operation seems to already be in progress.", "OK");
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    _page._loadingDialog.ShowIndicatorPopup();
                });

                var success = await _page._viewModel.GetTripInfoAsync(pageName, message, type);

                // The matching data panel is found by its ClassId, "DATA:" plus the type; any
                // panel whose first child is not a TripInfoWebView is skipped.
                foreach (ContentView panels in _page._tripInfoPanels.Children)
                {
                    var stackLayout = (StackLayout)panels.Content;
                    if (stackLayout.ClassId != "DATA:" + type)
                    {
                        continue;
                    }
                    var content = stackLayout.Children.FirstOrDefault();
                    var clickedOnPanelsWebView = content as TripInfoWebView;
                    if (clickedOnPanelsWebView == null)
                    {
                        continue;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Relative links beginning "/" are rewritten to start with
                        // Constants.FakeUrl, and the HTML is formatted into Constants.TripInfoHtml
                        // with an empty second argument, matching FlightDataPanel. The same web
                        // view is then removed from the layout and added back.
                        clickedOnPanelsWebView.Source = new HtmlWebViewSource { Html = string.Format(Constants.TripInfoHtml, (_page._viewModel.GetProfileValues(type) ?? string.Empty).Replace("<a href=\"/", "<a href=\"" + Constants.FakeUrl), string.Empty) };
                        stackLayout.Children.RemoveAt(0);
                        stackLayout.Children.Add(clickedOnPanelsWebView);
                    });
                }

                if (!_page._viewModel.ReceivedHi5 && success)
                {
                    await _page._flightHistory.SaveFlightDataAsync(_page.GetFlightDataToSave());
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    _page._loadingDialog.DismissPopup();
                });
            }
        }

        /// <summary>
        /// Content area for one section: a web view inside a StackLayout whose ClassId is "DATA:"
        /// plus the type. HI3/HI5 starts open at 75 percent of the page height; every other section
        /// starts collapsed at 0.5.
        /// </summary>
        private class FlightDataPanel : ContentView
        {
            /// <summary>
            /// Open state that AnimatePanel reads and toggles on Android.
            /// </summary>
            public bool IsOpen;

            public FlightDataPanel(TripInfoPage page, string type, string data)
            {
                if (type == "HI3/HI5")
                {
                    IsOpen = true;
                }

                // JavaScript is disabled, and the width follows the page width at the time the
                // panel is created.
                var webView = new TripInfoWebView
                {
                    BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = page.Width,
                    HeightRequest = (type == "HI3/HI5") ? page._pageHeight * 0.75 : 0.5,
                    DisableJavaScript = true
                };

                BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor;
                var stackLayout = new StackLayout
                {
                    ClassId = "DATA:" + type,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor,
                    Padding = new Thickness(0, 5, 0, 0),
                    Children = { webView }
                };
                Content = stackLayout;
                // Null data becomes empty text, and relative links are prefixed with
                // Constants.FakeUrl before the HTML is formatted into the page template.
                Device.BeginInvokeOnMainThread(() =>
                {
                    webView.Source = new HtmlWebViewSource { Html = string.Format(Constants.TripInfoHtml, (data ?? string.Empty).Replace("<a href=\"/", "<a href=\"" + Constants.FakeUrl), string.Empty) };
                });
            }
        }

        /// <summary>
        /// Holds the tracking id used by the Reset Trip toolbar command.
        /// </summary>
        private static class TGR
        {
            public const string TripInfoResetLeg = "TapGestureRecognizer_16";
        }
    }
}

/*
 * Shows one past trip as a column of collapsible sections. Each non-empty text field of the view
 * model becomes a tappable header panel, followed by a data panel whose web view renders that text
 * as HTML. OnAppearing rebuilds the scroll view and every panel each time the page appears, and
 * OnSizeAllocated keeps panel widths matched to the page. Tapping a header calls AnimatePanel,
 * which pairs the header with its data panel through the ClassId of their inner stacks: the bare
 * type for a header, and "DATA:" plus the type for a data panel. A busy popup is shown and
 * dismissed around this work, and web view alerts arrive through MessagingCenter while the page is
 * visible.
 */
using System;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views.WebViews;
using Microsoft.AppCenter.Crashes;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using System.Threading.Tasks;


namespace DALVINOR.MAP.Pages
{
    public partial class TripInfoHistoryDetailPage : ContentPage
    {
        #region Fields
        /// <summary>
        /// Created once in Init and handed to ActivityPopup as its content; each appearance swaps
        /// the scroll view inside it.
        /// </summary>
        private StackLayout _tripInfoRoot;
        /// <summary>
        /// Holds header and data panels in alternating order. AnimatePanel and OnSizeAllocated cast
        /// every child to ContentView, so only FlightPanel and FlightDataPanel instances belong
        /// here.
        /// </summary>
        private StackLayout _tripInfoPanels;
        private ScrollView _tripInfoScrollView;
        private readonly TripInfoHistoryDetailsViewModel _viewModel;
        /// <summary>
        /// Last size seen by OnSizeAllocated, so a repeated call with the same size does nothing.
        /// </summary>
        private double _height, _width;
        /// <summary>
        /// Matches no panel type, so AnimatePanel given this key collapses every data panel and, on
        /// Android, gives input back to the scroll view.
        /// </summary>
        private const string CloseAllPanelsKey = "nothing";
        #endregion Fields

        #region Public Fields
        /// <summary>
        /// Set by OnSizeChanged. Expanded data panels take 75% of it; for example, a height of 800
        /// gives 600.
        /// </summary>
        public double PageHeight;
        #endregion Public Fields

        #region Constructors

        public TripInfoHistoryDetailPage()
        {
            BindingContext = _viewModel = new TripInfoHistoryDetailsViewModel();
            InitializeComponent();
            // Both constructors end here, so the root layout and the busy popup exist before
            // OnAppearing fills them.
            Init();
        }

        public TripInfoHistoryDetailPage(FlightData flightData)
        {
            BindingContext = _viewModel = new TripInfoHistoryDetailsViewModel(flightData);
            InitializeComponent();
            Title = "Trip Info History";
            Init();
        }
        #endregion Constructors

        #region Methods

        #region Private Methods

        /// <summary>
        /// Builds the root container and shows the busy indicator; OnAppearing adds the content and
        /// dismisses the indicator when it is done.
        /// </summary>
        private void Init()
        {
            _tripInfoRoot = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            ActivityPopup.PageContent = _tripInfoRoot;

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
        }

        /// <summary>
        /// Rebuilds all sections on every appearance in a fixed order: HI3/HI5, Flight Plan, Crew
        /// Info, TPS, MEL, Weather, Passenger Load/Info, Hotel. Sections with no text are left out.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removed again in OnDisappearing, so the handler is attached only once for each
            // visible period.
            SizeChanged += OnSizeChanged;
            // Runs once now so PageHeight holds the current height before any data panel reads it.
            OnSizeChanged(null, null);

            // Unsubscribing first keeps repeated appearances from registering the handler twice.
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");
            // Element 0 of the payload is the alert title and element 1 its message. A null
            // payload skips the alert but still dismisses the busy popup.
            MessagingCenter.Subscribe<string[]>(this, "WebViewAlert", strings =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    
                    if (strings != null)
                    {
                        await DisplayAlert(strings[0], strings[1], "OK"); 
                    }

                    ActivityPopup.DismissPopup();
                });
            });

            // Drops the scroll view from the previous appearance so its panels are not shown
            // twice.
            if (_tripInfoScrollView != null) _tripInfoRoot.Children.Remove(_tripInfoScrollView);
            // On Android the scroll view starts input-transparent; AnimatePanel later turns this
            // on and off as panels open and close.
            _tripInfoScrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                InputTransparent = App.IsAndroid,
                Orientation = ScrollOrientation.Vertical,
            };
            _tripInfoRoot.Children.Add(_tripInfoScrollView);

            _tripInfoPanels = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor
            };
            _tripInfoScrollView.Content = _tripInfoPanels;

            // HI3 and HI117 share one "HI3/HI5" section, joined by a blank line. HI3 "A" with
            // HI117 "B" gives "A\n\nB"; HI117 alone gives "\n\nB".
            if (!string.IsNullOrEmpty(_viewModel.HI3) || !string.IsNullOrEmpty(_viewModel.HI117))
            {
                var hiString = _viewModel.HI3 ?? string.Empty;
                if (!string.IsNullOrEmpty(_viewModel.HI117))
                {
                    hiString += "\n\n" + _viewModel.HI117;
                }
                    
                // The header always precedes its data panel, and both receive the same type
                // string, which AnimatePanel uses as the key to pair them.
                CreatePanel("HI3/HI5");
                CreateDataPanel("HI3/HI5", hiString);
            }

            if (!string.IsNullOrEmpty(_viewModel.FlightPlan))
            {
                CreatePanel("Flight Plan");
                CreateDataPanel("Flight Plan", _viewModel.FlightPlan);
            }

            if (!string.IsNullOrEmpty(_viewModel.CrewInfo))
            {
                CreatePanel("Crew Info");
                CreateDataPanel("Crew Info", _viewModel.CrewInfo);
            }

            if (!string.IsNullOrEmpty(_viewModel.TPS))
            {
                CreatePanel("TPS");
                CreateDataPanel("TPS", _viewModel.TPS);
            }

            if (!string.IsNullOrEmpty(_viewModel.MEL))
            {
                CreatePanel("MEL");
                CreateDataPanel("MEL", _viewModel.MEL);
            }

            // Joins up to five weather texts in this order, with a blank line only between
            // non-empty parts. If only arrival weather "X" and volcanic ash "Y" are present, the
            // result is "X\n\nY".
            var weatherCombined = string.Empty;
            if (!string.IsNullOrEmpty(_viewModel.WeatherDeparture))
            {
                weatherCombined = _viewModel.WeatherDeparture;
            }

            if (!string.IsNullOrEmpty(_viewModel.WeatherArrival))
            {
                weatherCombined = $"{(string.IsNullOrEmpty(weatherCombined) ? string.Empty : weatherCombined + "\n\n")}" +
                                  $"{_viewModel.WeatherArrival}";
            }

            if (!string.IsNullOrEmpty(_viewModel.ForecastDeparture))
            {
                weatherCombined = $"{(string.IsNullOrEmpty(weatherCombined) ? string.Empty : weatherCombined + "\n\n")}" +
                                  $"{_viewModel.ForecastDeparture}";
            }

            if (!string.IsNullOrEmpty(_viewModel.ForecastArrival))
            {
                weatherCombined = $"{(string.IsNullOrEmpty(weatherCombined) ? string.Empty : weatherCombined + "\n\n")}" +
                                  $"{_viewModel.ForecastArrival}";
            }

            if (!string.IsNullOrEmpty(_viewModel.VolcanicAsh))
            {
                weatherCombined = $"{(string.IsNullOrEmpty(weatherCombined) ? string.Empty : weatherCombined + "\n\n")}" +
                                  $"{_viewModel.VolcanicAsh}";
            }

            if (!string.IsNullOrEmpty(weatherCombined))
            {
                CreatePanel("Weather");
                CreateDataPanel("Weather", weatherCombined);
            }

            // The four standby lists are joined the same way, in the order load, all, special,
            // armed.
            var paxInfo = string.Empty;
            if (!string.IsNullOrEmpty(_viewModel.StandbyListLoad))
            {
                paxInfo = _viewModel.StandbyListLoad;
            }

            if (!string.IsNullOrEmpty(_viewModel.StandbyListAll))
            {
                paxInfo = $"{(string.IsNullOrEmpty(paxInfo) ? string.Empty : paxInfo + "\n\n")}" +
                                  $"{_viewModel.StandbyListAll}";
            }

            if (!string.IsNullOrEmpty(_viewModel.StandbyListSpecial))
            {
                paxInfo = $"{(string.IsNullOrEmpty(paxInfo) ? string.Empty : paxInfo + "\n\n")}" +
                                  $"{_viewModel.StandbyListSpecial}";
            }

            if (!string.IsNullOrEmpty(_viewModel.StandbyListArmed))
            {
                paxInfo = $"{(string.IsNullOrEmpty(paxInfo) ? string.Empty : paxInfo + "\n\n")}" +
                                  $"{_viewModel.StandbyListArmed}";
            }

            if (!string.IsNullOrEmpty(paxInfo))
            {
                CreatePanel("Passenger Load/Info");
                CreateDataPanel("Passenger Load/Info", paxInfo);
            }

            if (!string.IsNullOrEmpty(_viewModel.Hotel))
            {
                CreatePanel("Hotel");
                CreateDataPanel("Hotel", _viewModel.Hotel);
            }

            // On Android this collapses every data panel, including HI3/HI5, which was built open.
            // On iOS it only refreshes PageHeight.
            OnSizeChanged(null, null);

            // Closes the indicator shown by Init.
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }

        /// <summary>
        /// Skips work when the size has not changed. Otherwise it queues a width update for each
        /// panel on the main thread, then a relayout of the stack.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width == _width && height == _height) return;
            _width = width;
            _height = height;

            if (_tripInfoPanels == null) return;
            foreach (var csView in _tripInfoPanels.Children)
            {
                // Depends on every child of the panel stack being a ContentView.
                var contentView = (ContentView)csView;
                // Each foreach iteration has its own contentView, so every queued action sets the
                // width of its own panel.
                Device.BeginInvokeOnMainThread(() => { contentView.WidthRequest = width; });
            }
            Device.BeginInvokeOnMainThread(() => { _tripInfoPanels.ForceLayout(); });
        }

        /// <summary>
        /// Reverses the handler and message hookups from OnAppearing. The panels stay in place
        /// until the next appearance replaces them.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SizeChanged -= OnSizeChanged;

            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });

        }

        /// <summary>
        /// Refreshes PageHeight and, on Android, collapses all data panels through the key that
        /// matches no type.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            PageHeight = this.Height;
            if(App.IsAndroid)
            {
                AnimatePanel(CloseAllPanelsKey);
            }
            
        }

        /// <summary>
        /// The tap callback runs AnimatePanel on the main thread. An ArgumentException is reported
        /// with Crashes.TrackError instead of escaping the handler.
        /// </summary>
        private void CreatePanel(string type)
        {
            _tripInfoPanels.Children.Add(new FlightPanel(type, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        AnimatePanel(type);
                    }
                    catch (ArgumentException a)
                    {
                        Crashes.TrackError(a);
                    }
                    
                });
            }));
        }

        /// <summary>
        /// Passes the page so the data panel can size its web view from the page width and
        /// PageHeight at creation.
        /// </summary>
        private void CreateDataPanel(string type, string data)
        {
            _tripInfoPanels.Children.Add(new FlightDataPanel(this, type, data));
        }

        /// <summary>
        /// Walks the panels in order. Because each header comes just before its data panel,
        /// labelPanel is already set when the matching data panel is reached, and the scroll
        /// targets that header; otherwise it scrolls to 50 units above the data panel.
        /// </summary>
        private void AnimatePanel(string type)
        {
            if (_tripInfoPanels == null || _tripInfoScrollView == null) return;
            FlightPanel labelPanel = null;

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
            foreach (ContentView contentView in _tripInfoPanels.Children)
            {
                var panelStack = (StackLayout)contentView.Content;

                if (panelStack.ClassId == type)
                {
                    labelPanel = (FlightPanel)contentView;
                }

                else if (panelStack.ClassId.Contains("DATA:"))
                {
                    var panel = (FlightDataPanel)contentView;

                    if (App.IsAndroid)
                    {
                        // Substring(5) strips the five-character "DATA:" prefix, leaving the type.
                        if (panelStack.ClassId.Substring(5) != type)
                        {
                            // Every other panel collapses and is marked closed, so at most one
                            // stays open.
                            panelStack.HeightRequest = 0.5;
                            panel.IsOpen = false;
                        }
                        else
                        {
                            // Tapping an open panel closes it and lets the scroll view receive
                            // input again; opening one makes the scroll view input-transparent.
                            if (panel.IsOpen)
                            {
                                panelStack.HeightRequest = 0.5;
                                panel.IsOpen = false;
                                _tripInfoScrollView.InputTransparent = false;
                            }
                            else
                            {
                                panelStack.HeightRequest = PageHeight * 0.75;
                                panel.IsOpen = true;
                                _tripInfoScrollView.InputTransparent = true;

                                // Waits 300 ms off the main thread, then scrolls on the main
                                // thread to bring the opened section to the top.
                                Task.Run(async () =>
                                {
                                    await Task.Delay(300);
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        if (labelPanel != null)
                                        {
                                            await _tripInfoScrollView.ScrollToAsync(labelPanel, ScrollToPosition.Start,
                                            true);
                                        }
                                        else
                                        {
                                            await _tripInfoScrollView.ScrollToAsync(0, panel.Y - 50, true);
                                        }

                                    });
                                });
                            }
                        }


                        // Checked for each data panel; with the close-all key, the scroll view
                        // takes input again.
                        if (type == CloseAllPanelsKey)
                        {
                            _tripInfoScrollView.InputTransparent = false;
                        }
                    }

                    //IOS
                    else
                    {
                        // On iOS other panels are also hidden. The selected panel is always shown
                        // and never toggled, so a second tap keeps it open, and the scroll is
                        // started without awaiting it.
                        if (panelStack.ClassId.Substring(5) != type)
                        {
                            panelStack.IsVisible = false;
                            panelStack.HeightRequest = 0.5;
                        }
                        else
                        {
                            panelStack.IsVisible = true;
                            panelStack.HeightRequest = PageHeight * 0.75;
                            if (labelPanel != null)
                            {
                                _tripInfoScrollView.ScrollToAsync(0, labelPanel.Y, true);
                            } else
                            {
                                _tripInfoScrollView.ScrollToAsync(0, panel.Y - 50, true);
                            }
                            
                        }
                    }
                }
            }

            // Queued after the show call at the start, so the indicator is dismissed once the
            // queued work before it has run.
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
             
        }
        #endregion Private Methods
        #endregion Methods

        #region Inner Types
        /// <summary>
        /// A header bar holding a large, centred white label. The ClassId of its inner stack equals
        /// the type, and AnimatePanel matches on that.
        /// </summary>
        private class FlightPanel : ContentView
        {
            public FlightPanel(string type, Action callback = null)
            {
                BackgroundColor = ConstantColors.DalvinorBlueColor;
                var panel = new StackLayout
                {
                    ClassId = type,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = 0,
                    Children =
                    {
                        new Label()
                        {
                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                            Text = type,
                            TextColor = Color.White,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center
                        }
                    }
                };
                Content = panel;

                GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command((o) =>
                    {
                        uint animLength;
                        // A press effect scales to 0.95 and back, only when
                        // ConvertToAnimationLength succeeds and no ScaleTo animation is already
                        // running. The callback fires even when the effect is skipped.
                        if (DisplayHelper.ConvertToAnimationLength(50, out animLength) &&
                            !this.AnimationIsRunning("ScaleTo"))
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await this.ScaleTo(0.95, animLength, Easing.CubicInOut);
                                await this.ScaleTo(1, animLength, Easing.CubicInOut);
                            });
                        }
                        callback?.Invoke();
                    })
                });
            }
        }

        private class FlightDataPanel : ContentView
        {
            /// <summary>
            /// Tracks the expanded state that AnimatePanel toggles on Android. Only the HI3/HI5
            /// panel starts with it set to true.
            /// </summary>
            public bool IsOpen;
            public FlightDataPanel(TripInfoHistoryDetailPage page, string type, string data)
            {
                // HI3/HI5 starts open, with a web view height of 75% of PageHeight; every other
                // section starts at 0.5.
                if (type == "HI3/HI5")
                {
                    IsOpen = true;
                }

                BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor;
                var panel = new StackLayout
                {
                    ClassId = "DATA:" + type,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 5, 0, 0),
                    BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor,
                    Children =
                    {
                        new TripInfoWebView()
                        {
                            BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            WidthRequest = page.Width,
                            HeightRequest = type == "HI3/HI5" ? page.PageHeight * 0.75 : 0.5,
                            Source = new HtmlWebViewSource
                            {
                                Html = string.Format(Constants.TripInfoHtml, data ?? string.Empty, Constants.JSDisableAnchorsExceptTelMailHttp)
                            }
                        }
                    }
                };

                Content = panel;
            }
        }
        #endregion
    }
}

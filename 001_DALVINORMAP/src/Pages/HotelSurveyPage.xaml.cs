using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Core;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Logging;
using DALVINOR.MAP.Views;
using Microsoft.AppCenter.Crashes;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HotelSurveyPage : ContentPage
    {
        private readonly HotelTransportSurveyViewModel _viewModel;
        private AnswerBeingShown _currentAnswersBeingShown = AnswerBeingShown.None;
        private ContentView _popupBackground;
        private Frame _answerListViewFrame;
        private ListView _answerListView;
        private Button _okButton;
        private bool _infoFilled;
        private DALVINOR.MAP.Logging.ILogger Logger = DALVINOR.MAP.Logging.Logger.Instance;
        /// <summary>
        /// Page for rating a layover hotel and its transport, seeded from the answers already held
        /// in answeredSurvey.
        /// </summary>
        public HotelSurveyPage(HotelTransportAnsweredSurvey answeredSurvey, RemoteNotification hotelSurveyRemoteNotification)
        {
            InitializeComponent();
            // The view model is created before Init runs and is also the binding context, so the
            // XAML bindings and the page code share the one instance.
            BindingContext = _viewModel = new HotelTransportSurveyViewModel(answeredSurvey, hotelSurveyRemoteNotification);
            // Each survey is registered at most once in App.CurrentlyDisplayedSurveys, keyed by
            // NotificationId, so opening the page again for the same notification adds no
            // duplicate entry.
            if (!App.CurrentlyDisplayedSurveys.Any(x => x.NotificationId == answeredSurvey.NotificationId))
            {
                App.CurrentlyDisplayedSurveys.Add(answeredSurvey);
            }
            Init(answeredSurvey.CityCodeAnswer, answeredSurvey.HotelNameAnswer, answeredSurvey.LayoverDateAnswer);
        }

        /// <summary>
        /// Builds every runtime-made view and wires every tap handler on the page. It reads
        /// _viewModel and _infoFilled only when a tap or a binding change happens, never while
        /// building. Because of that, Init can run before the view model's answer lists are filled,
        /// but those lists must be filled before the user taps anything.
        /// </summary>
        private void Init (string cityCode, string hotelName, DateTime dateOfStay)
        {
            // Phones get the smaller named size so the button fits narrower screens.
            RemindMeLaterButton.FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Small : NamedSize.Default, typeof(Button));

            // The indicator is queued onto the main thread rather than shown inline, so it appears
            // after the current UI work finishes.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            // hotelName and cityCode must not be null, or ToUpperInvariant throws. For example,
            // "Grand" and "lon" become "GRAND - LON".
            HotelNameLabel.Text = $"{hotelName.ToUpperInvariant()} - {cityCode.ToUpperInvariant()}";
            // The month name follows the current culture, for example "Date of stay: March 05,
            // 2021" under an English culture.
            DateLabel.Text = $"Date of stay: {dateOfStay.ToString("MMMM dd, yyyy")}";

            // create hotel answers list
            _answerListView = new ListView()
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var label = new Label()
                    {
                        FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Medium : NamedSize.Large, typeof(Label))
                    };

                    // The visible text goes through a converter, while ClassId keeps the raw item
                    // string. Selection matching compares ClassId against the stored answers, so
                    // the raw string, not the shown text, is the key.
                    label.SetBinding(Label.TextProperty, ".", converter: HotelSurveyAnswerRemoveColorConverter.Instance);
                    label.SetBinding(Label.ClassIdProperty, ".");

                    ViewCell cell = new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(3),
                            Children =
                            {
                                label
                            }
                        }
                    };

                    // Runs each time a cell receives its item, including when ItemsSource is
                    // rebound for another tile. If the item equals the stored choice for the list
                    // now shown, that row is painted and remembered, so reopening a popup shows
                    // the earlier pick highlighted. The value of _currentAnswersBeingShown decides
                    // which stored choice is compared, so it must already be set when ItemsSource
                    // changes.
                    label.BindingContextChanged += (sender, args) =>
                    {
                        switch (_currentAnswersBeingShown)
                        {
                            case AnswerBeingShown.None:
                                break;
                            case AnswerBeingShown.HotelRatingAnswers:
                                // The hotel rating list matches on the display text but takes its
                                // colour from the stored numeric answer. Both values must be
                                // non-empty for a row to be highlighted.
                                if (!string.IsNullOrEmpty(_viewModel.SelectedHotelRatingDisplayAnswer) && !string.IsNullOrEmpty(_viewModel.SelectedHotelRatingAnswer) && ((Label)sender).ClassId == _viewModel.SelectedHotelRatingDisplayAnswer)
                                {
                                    cell.View.BackgroundColor = ChangeRatingAnswerToColor(_viewModel.SelectedHotelRatingAnswer);
                                    _viewModel.SelectedRatingViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.HotelRatingGreenRectangleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedHotelRatingRectangleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedHotelRatingRectangleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.SuccessColor;
                                    _viewModel.SelectedYellowHotelRectangleViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.HotelRatingWhiteRectangleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedHotelRatingRectangleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedHotelRatingRectangleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.SuccessColor;
                                    _viewModel.SelectedYellowHotelRectangleViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.HotelRatingYellowRectangleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedHotelRatingRectangleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedHotelRatingRectangleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.WarningColor;
                                    _viewModel.SelectedYellowHotelRectangleViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.HotelRatingRedRectangleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedHotelRatingRectangleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedHotelRatingRectangleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.DalvinorRedColor;
                                    _viewModel.SelectedRedHotelRectangleViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.TransportToGreenCircleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedTransportToCircleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedTransportToCircleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.SuccessColor;
                                    _viewModel.SelectedYellowTransportToViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.TransportToYellowCircleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedTransportToCircleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedTransportToCircleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.WarningColor;
                                    _viewModel.SelectedYellowTransportToViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.TransportToRedCircleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedTransportToCircleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedTransportToCircleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.DalvinorRedColor;
                                    _viewModel.SelectedRedTransportToViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.TransportFromGreenCircleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedTransportFromCircleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedTransportFromCircleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.SuccessColor;
                                    _viewModel.SelectedYellowTransportFromViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.TransportFromYellowCircleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedTransportFromCircleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedTransportFromCircleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.WarningColor;
                                    _viewModel.SelectedYellowTransportFromViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.TransportFromRedCircleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedTransportFromCircleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedTransportFromCircleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.DalvinorRedColor;
                                    _viewModel.SelectedRedTransportFromViewCell = cell;
                                }
                                break;
                            default:
                                break;
                        }
                    };

                    cell.View.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            // Taps on popup rows are ignored until _infoFilled is set, the same
                            // gate the coloured tiles use.
                            if (_infoFilled)
                            {
                                // Items in every bound answer list are expected to be strings. Any
                                // other item type makes this cast throw.
                                string bindingContext = (string)cell.BindingContext;
                                string anserVal = "";
                                string displayAns = "";
                                switch (_currentAnswersBeingShown)
                                {
                                    case AnswerBeingShown.None:
                                        break;
                                    case AnswerBeingShown.HotelRatingAnswers:
                                        // Clear the previous highlight before moving it, so only
                                        // one row in this list stays coloured. The first time,
                                        // there is no previous cell and this step is skipped.
                                        if (_viewModel.SelectedRatingViewCell != null)
                                        {
                                            _viewModel.SelectedRatingViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        // HotelRatingDisplayAnswers and HotelRatingAnswers are
                                        // treated as parallel lists: the tapped display text is
                                        // looked up in the first, and that position is read from
                                        // the second. If the text is not in
                                        // HotelRatingDisplayAnswers, IndexOf returns -1 and the
                                        // indexer throws, so both lists must hold matching entries
                                        // in the same order.
                                        anserVal = _viewModel.HotelRatingAnswers[_viewModel.HotelRatingDisplayAnswers.IndexOf(bindingContext)];

                                        _viewModel.SelectedHotelRatingDisplayAnswer = bindingContext;
                                        _viewModel.SelectedHotelRatingAnswer = anserVal;
                                        _viewModel.SelectedRatingViewCell = cell;

                                        // The colour comes from the numeric answer rather than
                                        // from the row. The same rows can therefore show different
                                        // colours depending on the value mapped to them.
                                        cell.View.BackgroundColor = ChangeRatingAnswerToColor(anserVal);

                                        break;
                                    case AnswerBeingShown.HotelRatingGreenRectangleAnswers:
                                        if (_viewModel.SelectedGreenHotelRectangleViewCell != null)
                                        {
                                            _viewModel.SelectedGreenHotelRectangleViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        // The tapped text is kept as the rectangle answer, while
                                        // the numeric rating is fixed for this colour whichever
                                        // row was tapped.
                                        _viewModel.SelectedHotelRatingRectangleAnswer = bindingContext;
                                        _viewModel.SelectedGreenHotelRectangleViewCell = cell;

                                        anserVal = "10";

                                        // The display list is indexed as 10 minus the numeric
                                        // answer, so entry 0 goes with "10", entry 3 with "7",
                                        // entry 7 with "3" and entry 9 with "1".
                                        // HotelRatingDisplayAnswers therefore needs at least ten
                                        // entries, ordered from the highest rating down.
                                        displayAns = _viewModel.HotelRatingDisplayAnswers[10 - Convert.ToInt32(anserVal)];

                                        _viewModel.SelectedHotelRatingDisplayAnswer = displayAns;
                                        _viewModel.SelectedHotelRatingAnswer = anserVal;

                                        cell.View.BackgroundColor = ConstantColors.SuccessColor;

                                        _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.Green;

                                        break;
                                    case AnswerBeingShown.HotelRatingWhiteRectangleAnswers:
                                        if (_viewModel.SelectedGreenHotelRectangleViewCell != null)
                                        {
                                            _viewModel.SelectedGreenHotelRectangleViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        _viewModel.SelectedHotelRatingRectangleAnswer = bindingContext;
                                        _viewModel.SelectedGreenHotelRectangleViewCell = cell;

                                        anserVal = "7";

                                        displayAns = _viewModel.HotelRatingDisplayAnswers[10 - Convert.ToInt32(anserVal)];

                                        _viewModel.SelectedHotelRatingDisplayAnswer = displayAns;
                                        _viewModel.SelectedHotelRatingAnswer = anserVal;

                                        cell.View.BackgroundColor = ConstantColors.SuccessColor;

                                        _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.White;

                                        break;
                                    case AnswerBeingShown.HotelRatingYellowRectangleAnswers:
                                        if (_viewModel.SelectedYellowHotelRectangleViewCell != null)
                                        {
                                            _viewModel.SelectedYellowHotelRectangleViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        _viewModel.SelectedHotelRatingRectangleAnswer = bindingContext;
                                        _viewModel.SelectedYellowHotelRectangleViewCell = cell;

                                        anserVal = "3";

                                        displayAns = _viewModel.HotelRatingDisplayAnswers[10 - Convert.ToInt32(anserVal)];

                                        _viewModel.SelectedHotelRatingDisplayAnswer = displayAns;
                                        _viewModel.SelectedHotelRatingAnswer = anserVal;

                                        cell.View.BackgroundColor = ConstantColors.WarningColor;

                                        _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.Yellow;

                                        break;
                                    case AnswerBeingShown.HotelRatingRedRectangleAnswers:
                                        if (_viewModel.SelectedRedHotelRectangleViewCell != null)
                                        {
                                            _viewModel.SelectedRedHotelRectangleViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        _viewModel.SelectedHotelRatingRectangleAnswer = bindingContext;
                                        _viewModel.SelectedRedHotelRectangleViewCell = cell;

                                        anserVal = "1";

                                        displayAns = _viewModel.HotelRatingDisplayAnswers[10 - Convert.ToInt32(anserVal)];

                                        _viewModel.SelectedHotelRatingDisplayAnswer = displayAns;
                                        _viewModel.SelectedHotelRatingAnswer = anserVal;

                                        cell.View.BackgroundColor = ConstantColors.DalvinorRedColor;

                                        _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.Red;

                                        break;
                                    case AnswerBeingShown.TransportToGreenCircleAnswers:
                                        if (_viewModel.SelectedGreenTransportToViewCell != null)
                                        {
                                            _viewModel.SelectedGreenTransportToViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        // Transport answers store only the tapped text plus the
                                        // circle colour; no numeric rating is derived for them.
                                        _viewModel.SelectedTransportToCircleAnswer = bindingContext;
                                        _viewModel.SelectedGreenTransportToViewCell = cell;

                                        cell.View.BackgroundColor = ConstantColors.SuccessColor;

                                        _viewModel.TransportToCircleClicked = HotelTransportSurveyViewModel.CircleColors.Green;

                                        break;
                                    case AnswerBeingShown.TransportToYellowCircleAnswers:
                                        if (_viewModel.SelectedYellowTransportToViewCell != null)
                                        {
                                            _viewModel.SelectedYellowTransportToViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        _viewModel.SelectedTransportToCircleAnswer = bindingContext;
                                        _viewModel.SelectedYellowTransportToViewCell = cell;

                                        cell.View.BackgroundColor = ConstantColors.WarningColor;

                                        _viewModel.TransportToCircleClicked = HotelTransportSurveyViewModel.CircleColors.Yellow;

                                        break;
                                    case AnswerBeingShown.TransportToRedCircleAnswers:
                                        if (_viewModel.SelectedRedTransportToViewCell != null)
                                        {
                                            _viewModel.SelectedRedTransportToViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        _viewModel.SelectedTransportToCircleAnswer = bindingContext;
                                        _viewModel.SelectedRedTransportToViewCell = cell;

                                        cell.View.BackgroundColor = ConstantColors.DalvinorRedColor;

                                        _viewModel.TransportToCircleClicked = HotelTransportSurveyViewModel.CircleColors.Red;

                                        break;
                                    case AnswerBeingShown.TransportFromGreenCircleAnswers:
                                        if (_viewModel.SelectedGreenTransportFromViewCell != null)
                                        {
                                            _viewModel.SelectedGreenTransportFromViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        _viewModel.SelectedTransportFromCircleAnswer = bindingContext;
                                        _viewModel.SelectedGreenTransportFromViewCell = cell;

                                        cell.View.BackgroundColor = ConstantColors.SuccessColor;

                                        _viewModel.TransportFromCircleClicked = HotelTransportSurveyViewModel.CircleColors.Green;

                                        break;
                                    case AnswerBeingShown.TransportFromYellowCircleAnswers:
                                        if (_viewModel.SelectedYellowTransportFromViewCell != null)
                                        {
                                            _viewModel.SelectedYellowTransportFromViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        _viewModel.SelectedTransportFromCircleAnswer = bindingContext;
                                        _viewModel.SelectedYellowTransportFromViewCell = cell;

                                        cell.View.BackgroundColor = ConstantColors.WarningColor;

                                        _viewModel.TransportFromCircleClicked = HotelTransportSurveyViewModel.CircleColors.Yellow;

                                        break;
                                    case AnswerBeingShown.TransportFromRedCircleAnswers:
                                        if (_viewModel.SelectedRedTransportFromViewCell != null)
                                        {
                                            _viewModel.SelectedRedTransportFromViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        _viewModel.SelectedTransportFromCircleAnswer = bindingContext;
                                        _viewModel.SelectedRedTransportFromViewCell = cell;

                                        cell.View.BackgroundColor = ConstantColors.DalvinorRedColor;

                                        _viewModel.TransportFromCircleClicked = HotelTransportSurveyViewModel.CircleColors.Red;

                                        break;
                                    default:
                                        break;
                                }
                            }
                        })
                    });

                    return cell;
                })
            };

            var closeLabel = new Label
            {
                Text = "X",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Medium : NamedSize.Large, typeof(Label))
            };

            _okButton = new Button { Text = "OK" };
            // Looking up a missing key in Application.Current.Resources throws
            // KeyNotFoundException, so "BaseButtonStyle" and "BaseSeperatorStyle" must be defined
            // in the application resources.
            _okButton.Style = (Style)Application.Current.Resources["BaseButtonStyle"];
            // The size is taken for Label rather than Button, so the OK button's text matches the
            // popup labels.
            _okButton.FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Medium : NamedSize.Large, typeof(Label));

            // create the frame and add list view to it
            _answerListViewFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = 3,
                BorderColor = Color.Black,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Spacing = 0,
                    Children =
                    {
                        new ContentView
                        {
                            HorizontalOptions =  LayoutOptions.End,
                            Content = closeLabel,
                            Padding = 3
                        },
                        new BoxView
                        {
                            Style = (Style)Application.Current.Resources["BaseSeperatorStyle"]
                        },
                        _answerListView,
                        new BoxView
                        {
                            Style = (Style)Application.Current.Resources["BaseSeperatorStyle"]
                        },
                        _okButton
                    }
                }
            };

            _popupBackground = new ContentView
            {
                BackgroundColor = ConstantColors.DarkTransparentBackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = _answerListViewFrame
            };

            // One recognizer serves both the dimmed background and the "X" label. Either tap
            // closes the popup and resets the shown list to None, so later binding changes
            // highlight nothing.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ActivityPopup.DismissPopup();
                    _currentAnswersBeingShown = AnswerBeingShown.None;
                })
            };

            _popupBackground.GestureRecognizers.Add(tapGestureRecognizer);
            closeLabel.GestureRecognizers.Add(tapGestureRecognizer);

            RedHotelRatingRectangle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        // A null or empty answer list makes the tile do nothing. A list with more
                        // than one answer opens the popup, and a list with exactly one answer
                        // records it directly without showing anything.
                        if (!_viewModel.HotelRedAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.HotelRedAnswers.Count > 1)
                            {
                                // This must be set before the ItemsSource binding below. Cells
                                // created by the rebinding use this value in BindingContextChanged
                                // to pick which stored answer to highlight.
                                _currentAnswersBeingShown = AnswerBeingShown.HotelRatingRedRectangleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "HotelRedAnswers");
                                // The popup is laid out from the page origin at the page's current
                                // Width and Height, so the dimmed background covers the whole page
                                // at the size it had when the tile was tapped.
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.Red;
                                _viewModel.SelectedHotelRatingRectangleAnswer = _viewModel.HotelRedAnswers[0];
                                // Index 9 is the same slot the popup path reaches for "1" (10 - 1
                                // = 9). The single-answer path and the list path therefore store
                                // the same rating for this colour.
                                _viewModel.SelectedHotelRatingAnswer = _viewModel.HotelRatingAnswers[9];
                                // A direct pick also collapses the hotel sections through
                                // ToggelHotelSections(false). Tapping GeneralHotelRectangle passes
                                // true to bring them back.
                                ToggelHotelSections(false);
                            }
                        }
                    }
                })
            });

            YellowHotelRatingRectangle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.HotelYellowAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.HotelYellowAnswers.Count > 1)
                            {
                                _currentAnswersBeingShown = AnswerBeingShown.HotelRatingYellowRectangleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "HotelYellowAnswers");
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.Yellow;
                                _viewModel.SelectedHotelRatingRectangleAnswer = _viewModel.HotelYellowAnswers[0];
                                // Index 7 matches the popup path's "3" (10 - 3 = 7).
                                _viewModel.SelectedHotelRatingAnswer = _viewModel.HotelRatingAnswers[7];
                                ToggelHotelSections(false);
                            }
                        }
                    }
                })
            });

            WhiteHotelRatingRectangle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.HotelGreenAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.HotelGreenAnswers.Count > 1)
                            {
                                _currentAnswersBeingShown = AnswerBeingShown.HotelRatingWhiteRectangleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "HotelGreenAnswers");
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.White;
                                _viewModel.SelectedHotelRatingRectangleAnswer = _viewModel.HotelGreenAnswers[0];
                                // Index 3 matches the popup path's "7" (10 - 7 = 3).
                                _viewModel.SelectedHotelRatingAnswer = _viewModel.HotelRatingAnswers[3];
                                ToggelHotelSections(false);
                            }
                        }
                     }
                })
            });

            GreenHotelRatingRectangle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.HotelGreenAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.HotelGreenAnswers.Count > 1)
                            {
                                _currentAnswersBeingShown = AnswerBeingShown.HotelRatingGreenRectangleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "HotelGreenAnswers");
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.Green;
                                _viewModel.SelectedHotelRatingRectangleAnswer = _viewModel.HotelGreenAnswers[0];
                                // Index 0 matches the popup path's "10" (10 - 10 = 0).
                                _viewModel.SelectedHotelRatingAnswer = _viewModel.HotelRatingAnswers[0];
                                ToggelHotelSections(false);
                            }
                        }
                    }
                })
            });

            GeneralHotelRectangle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ToggelHotelSections(true);
                })
            });

            RedTransportToCircle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.TransportToRedAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.TransportToRedAnswers.Count > 1)
                            {
                                _currentAnswersBeingShown = AnswerBeingShown.TransportToRedCircleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "TransportToRedAnswers");
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.TransportToCircleClicked = HotelTransportSurveyViewModel.CircleColors.Red;
                                // Unlike the hotel tiles, a single transport answer is recorded
                                // without changing any section's visibility.
                                _viewModel.SelectedTransportToCircleAnswer = _viewModel.TransportToRedAnswers[0];
                            }
                        }
                    }
                })
            });

            YellowTransportToCircle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.TransportToYellowAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.TransportToYellowAnswers.Count > 1)
                            {
                                _currentAnswersBeingShown = AnswerBeingShown.TransportToYellowCircleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "TransportToYellowAnswers");
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.TransportToCircleClicked = HotelTransportSurveyViewModel.CircleColors.Yellow;
                                _viewModel.SelectedTransportToCircleAnswer = _viewModel.TransportToYellowAnswers[0];
                            }
                        }
                    }
                })
            });

            GreenTransportToCircle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.TransportToGreenAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.TransportToGreenAnswers.Count > 1)
                            {
                                _currentAnswersBeingShown = AnswerBeingShown.TransportToGreenCircleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "TransportToGreenAnswers");
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.TransportToCircleClicked = HotelTransportSurveyViewModel.CircleColors.Green;
                                _viewModel.SelectedTransportToCircleAnswer = _viewModel.TransportToGreenAnswers[0];
                            }
                        }
                    }
                })
            });

            RedTransportFromCircle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.TransportFromRedAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.TransportFromRedAnswers.Count > 1)
                            {
                                _currentAnswersBeingShown = AnswerBeingShown.TransportFromRedCircleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "TransportFromRedAnswers");
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.TransportFromCircleClicked = HotelTransportSurveyViewModel.CircleColors.Red;
                                _viewModel.SelectedTransportFromCircleAnswer = _viewModel.TransportFromRedAnswers[0];
                            }
                        }
                    }
                })
            });

            YellowTransportFromCircle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.TransportFromYellowAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.TransportFromYellowAnswers.Count > 1)
                            {
                                _currentAnswersBeingShown = AnswerBeingShown.TransportFromYellowCircleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "TransportFromYellowAnswers");
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.TransportFromCircleClicked = HotelTransportSurveyViewModel.CircleColors.Yellow;
                                _viewModel.SelectedTransportFromCircleAnswer = _viewModel.TransportFromYellowAnswers[0];
                            }
                        }
                    }
                })
            });

            GreenTransportFromCircle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.TransportFromGreenAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.TransportFromGreenAnswers.Count > 1)
                            {
                                _currentAnswersBeingShown = AnswerBeingShown.TransportFromGreenCircleAnswers;
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "TransportFromGreenAnswers");
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                _viewModel.TransportFromCircleClicked = HotelTransportSurveyViewModel.CircleColors.Green;
                                _viewModel.SelectedTransportFromCircleAnswer = _viewModel.TransportFromGreenAnswers[0];
                            }
                        }
                    }
                })
            });

            // Tapping the hidden placeholder reveals the comment entry for its section. The same
            // routine is used for all three sections, each with its own entry, editor and
            // character counter.
            HiddenHotelCommentContentView.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await ShowCommentFieldAsync(HiddenHotelCommentContentView, HotelCommentEntry, HotelCommentEditor, HotelCharacterCountLabel, true);
                })
            });

            HiddenTransportToCommentContentView.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await ShowCommentFieldAsync(HiddenTransportToCommentContentView, TransportToCommentEntry, TransportToCommentEditor, TransportToCharacterCountLabel, true);
                })
            });

            HiddenTransportFromCommentContentView.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await ShowCommentFieldAsync(HiddenTransportFromCommentContentView, TransportFromCommentEntry, TransportFromCommentEditor, TransportFromCharacterCountLabel, true);
                })
            });

            // The Cancel item is added on every platform except Android. It has no command
            // attached here.
            if (!App.IsAndroid)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Cancel",
                    Priority = 1,
                    Order = ToolbarItemOrder.Default
                });
            }
        }
    

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page can only be left
            // through cancel, remind later or submit, each of which pops the modal itself.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Handlers attached elsewhere are detached here so a closed page is not resized or
            // driven by list events; any later re-attach must pair with these removals.
            SizeChanged -= OnSizeChanged;
            _answerListView.ItemSelected -= DisableItemSelected;
            _okButton.Clicked -= OnAnswerListOkButtonClicked;

            // A list or indicator popup left open would outlive the page, so it is dismissed on
            // the main thread when the page goes away.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // Only the ratio of Width to Height matters, so a square page counts as portrait.
            var isLandscape = Width > Height;

            _answerListViewFrame.HeightRequest = Height * 0.7;

            double imageHeight, topBottomHeight;

            if (App.IsPhone)
            {
                // Circle size follows page width. On a 400 wide portrait phone, 400 * 0.2 gives 80
                // units per circle.
                imageHeight = isLandscape ? Width * .15 : Width * .2;
                topBottomHeight = isLandscape ? Height * 0.2 : Height * 0.1;
                _answerListView.WidthRequest = Width * 0.8;
            }
            else
            {
                imageHeight = isLandscape ? Width * .1 : Width * .15;
                topBottomHeight = isLandscape ? Height * 0.15 : Height * 0.05;
                _answerListView.WidthRequest = Width * 0.6;
            }

            // An open answer list is re-shown at the new page size; without this the popup
            // background would keep the old bounds after rotation.
            if (_currentAnswersBeingShown != AnswerBeingShown.None)
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                    ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0),
                        Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                });


            // All five hotel rectangles share one height so the rating row stays even.
            GreenHotelRatingRectangle.HeightRequest = RedHotelRatingRectangle.HeightRequest =
                WhiteHotelRatingRectangle.HeightRequest = YellowHotelRatingRectangle.HeightRequest =
                GeneralHotelRectangle.HeightRequest = topBottomHeight;

            // Width and height are set to the same value so each circle stays round.
            GreenTransportToCircle.WidthRequest = GreenTransportToCircle.HeightRequest =
                YellowTransportToCircle.WidthRequest = YellowTransportToCircle.HeightRequest =
                RedTransportToCircle.WidthRequest = RedTransportToCircle.HeightRequest =
                GreenTransportFromCircle.WidthRequest = GreenTransportFromCircle.HeightRequest =
                YellowTransportFromCircle.WidthRequest = YellowTransportFromCircle.HeightRequest =
                RedTransportFromCircle.WidthRequest = RedTransportFromCircle.HeightRequest = imageHeight;
        }

        void OnAnswerListOkButtonClicked(object sender, EventArgs eventArgs)
        {
            // Ignored until _infoFilled is set, so taps during loading do nothing.
            if (!_infoFilled)
                return;

            var animationButton = (Button)sender;
            // The press animation is skipped when no animation length is available or a scale is
            // still running, so rapid taps do not stack scales.
            if (DisplayHelper.ConvertToAnimationLength(100, out var animationLength) &&
                !animationButton.AnimationIsRunning("ScaleTo"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await animationButton.ScaleTo(0.8, animationLength, Easing.CubicInOut);
                    await animationButton.ScaleTo(1, animationLength, Easing.CubicInOut);
                });
            }

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            // Clearing the shown-answer state stops OnSizeChanged from reopening the popup after
            // it was dismissed.
            _currentAnswersBeingShown = AnswerBeingShown.None;
            ToggelHotelSections(false);
        }

        void ToggelHotelSections(bool isRatingSectionVisible)
        {
            // The rating grid and the three main sections are never visible together; Submit is
            // shown only with the main sections.
            if (isRatingSectionVisible)
            {
                RootHotelRatingGrid.IsVisible = true;

                //Hide everything else
                RootHotelGrid.IsVisible = false;
                HotelSeparator.IsVisible = false;
                RootTransportToGrid.IsVisible = false;
                TransToSeparator.IsVisible = false;
                RootTransportFromGrid.IsVisible = false;

                SubmitButton.IsVisible = false;
            }
            else
            {
                RootHotelRatingGrid.IsVisible = false;

                RootHotelGrid.IsVisible = true;
                HotelSeparator.IsVisible = true;
                RootTransportToGrid.IsVisible = true;
                TransToSeparator.IsVisible = true;
                RootTransportFromGrid.IsVisible = true;

                SubmitButton.IsVisible = true;
            }
        }

        async void OnCancelClicked(object sender, EventArgs e)
        {
            // Cancelling is permanent, so the user must confirm before anything is sent.
            var executeCancelSurvey = await DisplayAlert("CANCEL",
                "Are you sure that you want to cancel out of the survey? You will not be able to take this survey again if you cancel.",
                "Yes", "No");

            if (!executeCancelSurvey)
                return;

            var success = await _viewModel.CancelSurveyNotificationAsync(_viewModel.AnsweredSurvey);

            // On failure nothing local is deleted, so the survey stays scheduled and can be
            // retried; an alert appears only when errors are given.
            if (!success)
            {
                if (!string.IsNullOrEmpty(_viewModel.ValidationErrors))
                    await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
                return;
            }

            // Local deletion and unscheduling happen only after the remote cancel succeeded.
            await _viewModel.DeleteAndUnscheduleSurveyAsync(_viewModel.AnsweredSurvey, true);

            await _viewModel.DeleteHotelSurveyRemoteNotification();

            // Removing the survey from the displayed list lets it be shown again only if it is
            // re-added.
            var survey = App.CurrentlyDisplayedSurveys.FirstOrDefault(x => x.Id == _viewModel.AnsweredSurvey.Id);
            if (survey != null)
                App.CurrentlyDisplayedSurveys.Remove(survey);

            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, ((Element)sender).StyleId, ElementType.Button);

            await AnimateAsync(false);

            await Navigation.PopModalAsync();
        }

        async void OnRemindMeLaterClicked(object sender, EventArgs e)
        {
            // The settings read and confirm dialog are skipped until the page data is filled.
            if (!_infoFilled)
                return;

            var generalSettings = await GeneralSettingsRepository.Instance.GetAsync();

            var continueWithReminder = await DisplayAlert("REMIND LATER",
                $"Are you sure that you want to temporarily minimize the survey? The survey will prompt you again in {generalSettings.HotelSurveyRemindLaterMinutes} minutes. This can be changed from the General Settings page.", "Yes",
                "No");

            if (!continueWithReminder)
                return;

            // Every current answer is copied into the saved survey, so reopening it later restores
            // partial input.
            _viewModel.AnsweredSurvey.Status = HotelTransportAnsweredSurvey.HotelTransSurveyStatus.RemindLater;
            _viewModel.AnsweredSurvey.HotelRatingDisplayAnswer = _viewModel.SelectedHotelRatingDisplayAnswer;
            _viewModel.AnsweredSurvey.HotelRatingAnswer = _viewModel.SelectedHotelRatingAnswer;
            _viewModel.AnsweredSurvey.HotelColorAnswer =
                _viewModel.HotelRectangleClicked.ToString().ToUpperInvariant();
            _viewModel.AnsweredSurvey.TransportToColorAnswer =
                _viewModel.TransportToCircleClicked.ToString().ToUpperInvariant();
            _viewModel.AnsweredSurvey.TransportFromColorAnswer =
                _viewModel.TransportFromCircleClicked.ToString().ToUpperInvariant();
            _viewModel.AnsweredSurvey.HotelEvalAnswer = _viewModel.SelectedHotelRatingRectangleAnswer;
            _viewModel.AnsweredSurvey.TransportToEvalAnswer = _viewModel.SelectedTransportToCircleAnswer;
            _viewModel.AnsweredSurvey.TransportFromEvalAnswer = _viewModel.SelectedTransportFromCircleAnswer;
            _viewModel.AnsweredSurvey.HotelCommentAnswer = _viewModel.HotelComment;
            _viewModel.AnsweredSurvey.TransportToCommentAnswer = _viewModel.TransportToComment;
            _viewModel.AnsweredSurvey.TransportFromCommentAnswer = _viewModel.TransportFromComment;

            _viewModel.AnsweredSurvey.NotificationId = _viewModel.NotificationId;

            // Stored in UTC so the reminder time does not depend on the device time zone.
            _viewModel.AnsweredSurvey.LastRemindedDateTime = DateTime.UtcNow;

            // Older remind-later copies of this survey are removed before saving, keeping at most
            // one pending reminder per survey id.
            await _viewModel.DeleteAndUnscheduleAllRemindLaterSurveysAsync(_viewModel.AnsweredSurvey.Id);

            await _viewModel.SaveHotelTransAnsweredAsync(_viewModel.AnsweredSurvey);

            var result = await _viewModel.RescheduleHotelNotificationAsync(_viewModel.AnsweredSurvey);

            // A non-empty result is an error message; the page stays open and the survey is kept
            // saved with RemindLater status.
            if (!string.IsNullOrEmpty(result))
            {
                await DisplayAlert("ERROR", result, "OK");
                return;
            }

            else
            {
                await _viewModel.DeleteHotelSurveyRemoteNotification();

                var survey = App.CurrentlyDisplayedSurveys.FirstOrDefault(surv =>
                    surv.Id == _viewModel.AnsweredSurvey.Id);

                if (survey != null)
                    App.CurrentlyDisplayedSurveys.Remove(survey);
            }

            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, ((Element)sender).StyleId, ElementType.Button);

            await AnimateAsync(false);

            await Navigation.PopModalAsync();
        }

        async void OnSubmitClicked(object sender, EventArgs e)
        {
            if (!_infoFilled)
                return;

            // A null result means the survey is valid; any string is shown as the error.
            var errors = _viewModel.CanSubmitSurvey();
            if (errors != null)
            {
                await DisplayAlert("ERROR", errors, "OK");
                return;
            }

            var continueToSubmit = await DisplayAlert("SUBMIT", "Are you sure that you want to submit the survey?",
                "Yes", "No");

            if (!continueToSubmit)
                return;

            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, ((Element)sender).StyleId, ElementType.Button);

            // The Cancel toolbar item is added once only, so repeated submits do not stack items;
            // it lets the user abort the running request.
            if (ToolbarItems.All(item => item.Text != "Cancel"))
            {
                ToolbarItems.Add(new ToolbarItem()
                {
                    Text = "Cancel",
                    Command = new Command(() => { _viewModel.CancelSurveySubmissionRequest(); })
                });
            }

            var cancelItem = ToolbarItems.FirstOrDefault(item => item.Text == "Cancel");

            // The Cancel item is removed on both failure and success, so it exists only while a
            // submission is running.
            if (!(await _viewModel.SubmitSurveyAsync()))
            {
                if (cancelItem != null)
                    ToolbarItems.Remove(cancelItem);
                await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                return;
            }

            if (cancelItem != null)
                ToolbarItems.Remove(cancelItem);

            await _viewModel.DeleteAndUnscheduleSurveyAsync(_viewModel.AnsweredSurvey, true);

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            // The lookup happens before the remote notification is deleted; the removal follows
            // it.
            var survey = App.CurrentlyDisplayedSurveys.FirstOrDefault(surv => surv.Id == _viewModel.AnsweredSurvey.Id);

            await _viewModel.DeleteHotelSurveyRemoteNotification();

            if (survey != null)
                App.CurrentlyDisplayedSurveys.Remove(survey);

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            await AnimateAsync(false);

            await Navigation.PopModalAsync();
        }

        static Color ChangeRatingAnswerToColor(string answer)
        {
            // Answers are expected as a number, " - ", then text. Anything else, or a non-numeric
            // first part, gets the neutral blue.
            if (!answer.Contains(" - ")) return ConstantColors.DalvinorBlueOpaqueColor;

            var split = answer.Split(new[] { " - " }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length <= 1 || !int.TryParse(split[0], out var answerNumericValue))
                return ConstantColors.DalvinorBlueOpaqueColor;

            // Worked mapping: 5 and above is success, 3 to 4 is warning, 2 and below, including 0
            // and negatives, is red.
            return answerNumericValue > 4 ? ConstantColors.SuccessColor :
                answerNumericValue > 2 ? ConstantColors.WarningColor : ConstantColors.DalvinorRedColor;
        }

        async Task AnimateAsync(bool opening)
        {
            var easing = Easing.CubicInOut;
            // Scale 1 shows the sections, 0 hides them fully.
            var scale = opening ? 1 : 0;

            // The short delay gives the view time to settle before scaling starts.
            await Task.Delay(250);

            // When no animation length is available or a scale is running, the end scale is set at
            // once so the sections never stay half scaled.
            if (!DisplayHelper.ConvertToAnimationLength(200, out var animationLength) || RootHotelGrid.AnimationIsRunning("ScaleTo") ||
                RootTransportToGrid.AnimationIsRunning("ScaleTo") || RootTransportFromGrid.AnimationIsRunning("ScaleTo"))
            {
                RootHotelGrid.Scale = RootTransportToGrid.Scale = RootTransportFromGrid.Scale = scale;
                return;
            }

            if (opening)
            {
                // Opening is not awaited, so callers continue while the sections grow; closing is
                // awaited so the page pops only after the sections shrink.
                Device.BeginInvokeOnMainThread(async () => await Task.WhenAll(
                    RootHotelGrid.ScaleTo(1, animationLength, easing),
                    RootTransportToGrid.ScaleTo(1, animationLength, easing),
                    RootTransportFromGrid.ScaleTo(1, animationLength, easing)
                ));
            }
            else
            {
                await Task.WhenAll(
                    RootHotelGrid.ScaleTo(0, animationLength, easing),
                    RootTransportToGrid.ScaleTo(0, animationLength, easing),
                    RootTransportFromGrid.ScaleTo(0, animationLength, easing)
                );
            }
        }

        void DisableItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection keeps list rows from staying highlighted, and selecting the
            // same row again raises the event again.
            _answerListView.SelectedItem = null;
        }

        static async Task ShowCommentFieldAsync(ContentView hiddenContentView, Entry disabledEntry,
            Editor expandingEditor, Label characterCountLabel, bool setFocus)
        {
            hiddenContentView.IsVisible = false;
            disabledEntry.IsVisible = false;
            expandingEditor.IsVisible = true;
            characterCountLabel.IsVisible = true;
            // Phones get a smaller editor height than other devices.
            expandingEditor.HeightRequest = App.IsPhone ? 50 : 75;
            if (!setFocus)
                return;
            // The brief wait lets the editor become visible before focus is requested; focusing a
            // hidden control may not show the keyboard.
            await Task.Delay(100);
            expandingEditor.Focus();
        }
    

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is reset on every appearance and set again only after the answers are
            // saved, so a failed reload leaves it false.
            _infoFilled = false;

            OnSizeChanged(null, null);

            // The page stays open only when the survey's notification id is among
            // App.CurrentlyDisplayedSurveys; otherwise it animates in and then pops itself.
            var wasViewingAnswers = App.CurrentlyDisplayedSurveys.Any(x =>
                x.NotificationId == _viewModel.AnsweredSurvey.NotificationId);

            if (wasViewingAnswers)
            {
                // These handlers are attached on each appearance with no matching removal here, so
                // appearing again adds them a second time.
                SizeChanged += OnSizeChanged;
                _answerListView.ItemSelected += DisableItemSelected;
                _okButton.Clicked += OnAnswerListOkButtonClicked;

                // get the answer passed through the view model
                var answeredSurvey = _viewModel.AnsweredSurvey;

                if (answeredSurvey.Status == HotelTransportAnsweredSurvey.HotelTransSurveyStatus.New)
                {
                    var cityCodeAnswer = answeredSurvey.CityCodeAnswer;
                    var hotelNameAnswer = answeredSurvey.HotelNameAnswer;
                    var layoverDateAnswer = answeredSurvey.LayoverDateAnswer;
                    var departureDateTime = answeredSurvey.DepartureDateTime;

                    // get the questions and answers from the _viewModel so that we have them in local scope first
                    var previousResponse = await _viewModel.GetHotelTransportInfoQuestionsAndAnswersAsync();

                    // A validation error does not stop the flow; the fetched response is still
                    // used as the previously saved data.
                    if (string.IsNullOrEmpty(_viewModel.ValidationErrors) == false)
                    {
                        await DisplayAlert("ERROR", $"{_viewModel.ValidationErrors.Trim(new[] { '.' })}. Showing previously saved data.", "OK");
                    }

                    // re-assign the models questions and answers as the questions and answers we fetched need to
                    // be the ones we passed
                    _viewModel.QuestionsAndAnswers = previousResponse;

                    // The survey is rebuilt from the fetched questions while keeping the city,
                    // hotel, layover and departure answers read before the fetch, and the original
                    // Id, so the saved record replaces the same survey.
                    answeredSurvey = new HotelTransportAnsweredSurvey(previousResponse, cityCodeAnswer, hotelNameAnswer, layoverDateAnswer, departureDateTime)
                    {
                        Id = _viewModel.AnsweredSurvey.Id,
                        Status = HotelTransportAnsweredSurvey.HotelTransSurveyStatus.New,
                        NotificationId = _viewModel.NotificationId
                    };
                };

                string pollyRetryExpMessage = null;

                try
                {
                    // fill all the info with the data
                    await _viewModel.FillInfoAsync(answeredSurvey);
                }
                catch (Exception exception)
                {
                    // something happend trying to copy the data from the model to the xaml
                    Crashes.TrackError(exception);

                    pollyRetryExpMessage = exception.GetInnerExceptionsForDebugOrQa(
                        "An error occurred while attempting to parse survey data.",
                        "Contact the IT Help Desk if the problem persists.");
                }

                if (string.IsNullOrEmpty(pollyRetryExpMessage) == false)
                {
                    await DisplayAlert("ERROR", pollyRetryExpMessage, "OK");
                }

                // Comment fields start hidden and are reopened only for answers that already hold
                // text.
                if (string.IsNullOrEmpty(answeredSurvey.HotelCommentAnswer) == false)
                {
                    await ShowCommentFieldAsync(HiddenHotelCommentContentView, HotelCommentEntry, HotelCommentEditor, HotelCharacterCountLabel, false);
                }
                if (string.IsNullOrEmpty(answeredSurvey.TransportToCommentAnswer) == false)
                {
                    await ShowCommentFieldAsync(HiddenTransportToCommentContentView, TransportToCommentEntry, TransportToCommentEditor, TransportToCharacterCountLabel, false);
                }
                if (string.IsNullOrEmpty(answeredSurvey.TransportFromCommentAnswer) == false)
                {
                    await ShowCommentFieldAsync(HiddenTransportFromCommentContentView, TransportFromCommentEntry, TransportFromCommentEditor, TransportFromCharacterCountLabel, false);
                }


                // This save runs even when FillInfoAsync failed, because its error is only shown
                // to the user and is not rethrown.
                await _viewModel.SaveHotelTransAnsweredAsync(answeredSurvey);
                _infoFilled = true;

                // Unscheduling uses the same Id as the saved survey, so the reminder is cancelled
                // only after the answers are stored locally.
                _viewModel.UnscheduleSurvey(answeredSurvey.Id);
            }

            // The popup is dismissed on the main thread because the code above may resume after
            // awaits off the UI context.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            await AnimateAsync(true); // show whole content

            if (wasViewingAnswers == false)
            {
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// The values run from 0 to 11 with None last, so new entries belong before None.
        /// </summary>
        private enum AnswerBeingShown
        {
            HotelRatingAnswers = 0,
            HotelRatingGreenRectangleAnswers = 1,
            HotelRatingWhiteRectangleAnswers = 2,
            HotelRatingYellowRectangleAnswers = 3,
            HotelRatingRedRectangleAnswers = 4,
            TransportToGreenCircleAnswers = 5,
            TransportToYellowCircleAnswers = 6,
            TransportToRedCircleAnswers = 7,
            TransportFromGreenCircleAnswers = 8,
            TransportFromYellowCircleAnswers = 9,
            TransportFromRedCircleAnswers = 10,
            None = 11,
        }
    
    }
}

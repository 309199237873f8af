/*
 * Builds the interactive parts of the hotel and transport survey screen: the header labels, one
 * reusable answer-picker popup, and tap handlers on every colored hotel rating rectangle,
 * transport circle and hidden comment area. Once _infoFilled is set, tapping a colored shape does
 * one of two things. If that color has a single answer, the handler records it directly. If it has
 * several, the handler sets _currentAnswersBeingShown, binds the shared list view to that color's
 * answer list on the view model, and opens the popup. The cell template reads
 * _currentAnswersBeingShown to re-highlight a stored choice when cells get their items, and to
 * decide what a tap on a row writes back. Closing the popup resets the category to None, so this
 * one field is the shared state that links the shape handlers, the popup and the cell template.
 */
namespace DALVINOR.MAP.Pages
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using DALVINOR.MAP.Data.ViewModels;
    using DALVINOR.MAP.Helpers;
    using Microsoft.AppCenter.Crashes;
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.CommunityToolkit.UI.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class HotelSurveyPage : ContentPage
    {
        /// <summary>
        /// Sets up the page's controls and handlers on each call. hotelName and cityCode must be
        /// non-null, because ToUpperInvariant is called on both. Each call adds new gesture
        /// recognizers and, off Android, another toolbar item, without removing earlier ones.
        /// Calling it twice would therefore make every tap run two handlers.
        /// </summary>
        private void Init (string cityCode, string hotelName, DateTime dateOfStay)
        {
            // Phones use the Small named size for this button and other idioms use Default.
            // GetNamedSize turns the chosen name into a platform-specific point size for the
            // Button type.
            RemindMeLaterButton.FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Small : NamedSize.Default, typeof(Button));

            // BeginInvokeOnMainThread queues the call instead of running it inline. The indicator
            // popup is therefore shown on the UI thread, possibly only after Init has returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            // Both parts are upper-cased with invariant culture rules, so the header reads hotel,
            // a spaced dash, then city code, independent of the device locale.
            HotelNameLabel.Text = $"{hotelName.ToUpperInvariant()} - {cityCode.ToUpperInvariant()}";
            // The format produces the full month name, a two-digit day and a four-digit year. The
            // month name comes from the current culture.
            DateLabel.Text = $"Date of stay: {dateOfStay.ToString("MMMM dd, yyyy")}";

            // create hotel answers list
            _answerListView = new ListView()
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    // The template lambda runs once for every cell the list creates. Each cell
                    // therefore captures its own label and cell variables, and its handlers only
                    // ever recolor that one row.
                    var label = new Label()
                    {
                        FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Medium : NamedSize.Large, typeof(Label))
                    };

                    // Every list item is a plain string. The visible text passes through the
                    // converter, while ClassId receives the unconverted string below.
                    label.SetBinding(Label.TextProperty, ".", converter: HotelSurveyAnswerRemoveColorConverter.Instance);
                    // ClassId holds the raw item so the binding-context handler can compare it
                    // with the view model's Selected...Answer properties, which store raw list
                    // strings rather than converted display text.
                    label.SetBinding(Label.ClassIdProperty, ".");

                    // The label is wrapped in a StackLayout with padding 3. The background color
                    // and the tap recognizer are both set on this layout, so the whole padded row
                    // is colored and tappable.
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

                    // Runs whenever the label's binding context changes, for example when the list
                    // gets a new ItemsSource. It relies on ClassId already holding the new item
                    // when the event fires. If that item equals the stored choice for the category
                    // now shown, the row is recolored and stored on the view model as the selected
                    // cell. This is how reopening a popup shows the earlier choice highlighted.
                    label.BindingContextChanged += (sender, args) =>
                    {
                        // The category is read when the event fires, not when the template runs,
                        // so one template serves all categories. None, set when the popup is
                        // closed, restores nothing.
                        switch (_currentAnswersBeingShown)
                        {
                            case AnswerBeingShown.None:
                                break;
                            case AnswerBeingShown.HotelRatingAnswers:
                                // A hotel rating row is matched by its display string. Both the
                                // display string and the stored answer value must be non-empty,
                                // because the answer value, not the display text, selects the
                                // color through ChangeRatingAnswerToColor.
                                if (!string.IsNullOrEmpty(_viewModel.SelectedHotelRatingDisplayAnswer) && !string.IsNullOrEmpty(_viewModel.SelectedHotelRatingAnswer) && ((Label)sender).ClassId == _viewModel.SelectedHotelRatingDisplayAnswer)
                                {
                                    // The stored cell lets the tap handler reset this row to
                                    // Color.Default when a different rating is picked later.
                                    cell.View.BackgroundColor = ChangeRatingAnswerToColor(_viewModel.SelectedHotelRatingAnswer);
                                    _viewModel.SelectedRatingViewCell = cell;
                                }
                                break;
                            case AnswerBeingShown.HotelRatingGreenRectangleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedHotelRatingRectangleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedHotelRatingRectangleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.SuccessColor;
                                    _viewModel.SelectedGreenHotelRectangleViewCell = cell;
                                }
                                break;
                            // The white rectangle case matches and colors exactly like the green
                            // case, including writing to SelectedGreenHotelRectangleViewCell.
                            // White and green therefore share one remembered cell.
                            case AnswerBeingShown.HotelRatingWhiteRectangleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedHotelRatingRectangleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedHotelRatingRectangleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.SuccessColor;
                                    _viewModel.SelectedGreenHotelRectangleViewCell = cell;
                                }
                                break;
                            // All rectangle categories compare against the single
                            // SelectedHotelRatingRectangleAnswer. A row lights up only when its
                            // text equals the rectangle answer chosen last, whatever color that
                            // answer came from.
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
                            // Transport-to and transport-from keep separate selected strings. A
                            // choice for one trip leg never highlights a row while the other leg's
                            // list is shown. Each circle color still has its own cell slot.
                            case AnswerBeingShown.TransportToGreenCircleAnswers:
                                if (!string.IsNullOrEmpty(_viewModel.SelectedTransportToCircleAnswer) && ((Label)sender).ClassId == _viewModel.SelectedTransportToCircleAnswer)
                                {
                                    cell.View.BackgroundColor = ConstantColors.SuccessColor;
                                    _viewModel.SelectedGreenTransportToViewCell = cell;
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
                                    _viewModel.SelectedGreenTransportFromViewCell = cell;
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
                            // Row taps do nothing until _infoFilled is set. The colored shapes
                            // below use the same gate, so no answer can be recorded before then.
                            if (_infoFilled)
                            {
                                // The row's binding context is its raw answer string. The cast
                                // throws InvalidCastException if the bound list ever holds
                                // something other than strings.
                                string bindingContext = (string)cell.BindingContext;
                                string anserVal = "";
                                string displayAns = "";
                                // Every case follows the same order. First it clears this
                                // category's previously remembered row to Color.Default. Then it
                                // stores the new answer and row, colors the new row, and records
                                // which shape color was used. Without the clearing step, the old
                                // row would stay colored beside the new one.
                                switch (_currentAnswersBeingShown)
                                {
                                    case AnswerBeingShown.None:
                                        break;
                                    case AnswerBeingShown.HotelRatingAnswers:
                                        if (_viewModel.SelectedRatingViewCell != null)
                                        {
                                            _viewModel.SelectedRatingViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        // HotelRatingDisplayAnswers and HotelRatingAnswers are
                                        // used as parallel lists: the tapped display string's
                                        // position selects the stored answer at the same position.
                                        // For example, a string at display index 3 yields
                                        // HotelRatingAnswers[3]. A string absent from the display
                                        // list makes IndexOf return -1, which no list indexer
                                        // accepts.
                                        anserVal = _viewModel.HotelRatingAnswers[_viewModel.HotelRatingDisplayAnswers.IndexOf(bindingContext)];

                                        _viewModel.SelectedHotelRatingDisplayAnswer = bindingContext;
                                        _viewModel.SelectedHotelRatingAnswer = anserVal;
                                        _viewModel.SelectedRatingViewCell = cell;

                                        cell.View.BackgroundColor = ChangeRatingAnswerToColor(anserVal);

                                        break;
                                    case AnswerBeingShown.HotelRatingGreenRectangleAnswers:
                                        if (_viewModel.SelectedGreenHotelRectangleViewCell != null)
                                        {
                                            _viewModel.SelectedGreenHotelRectangleViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        // Only the tapped string is kept as the rectangle answer.
                                        // The numeric rating below is fixed per rectangle color
                                        // and does not depend on which row was chosen.
                                        _viewModel.SelectedHotelRatingRectangleAnswer = bindingContext;
                                        _viewModel.SelectedGreenHotelRectangleViewCell = cell;

                                        anserVal = "10";

                                        // Display answers are indexed from the top score downward,
                                        // so the index is 10 minus the rating. Green's "10" gives
                                        // 10 - 10 = 0, the first display answer. White, yellow and
                                        // red use 7, 3 and 1, which give indexes 3, 7 and 9.
                                        displayAns = _viewModel.HotelRatingDisplayAnswers[10 - Convert.ToInt32(anserVal)];

                                        _viewModel.SelectedHotelRatingDisplayAnswer = displayAns;
                                        _viewModel.SelectedHotelRatingAnswer = anserVal;

                                        cell.View.BackgroundColor = ConstantColors.SuccessColor;

                                        // HotelRectangleClicked records which colored rectangle
                                        // produced the answer, separately from the numeric rating
                                        // stored above.
                                        _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.Green;

                                        break;
                                    case AnswerBeingShown.HotelRatingWhiteRectangleAnswers:
                                        if (_viewModel.SelectedGreenHotelRectangleViewCell != null)
                                        {
                                            _viewModel.SelectedGreenHotelRectangleViewCell.View.BackgroundColor = Color.Default;
                                        }

                                        _viewModel.SelectedHotelRatingRectangleAnswer = bindingContext;
                                        _viewModel.SelectedGreenHotelRectangleViewCell = cell;

                                        // A white rectangle choice maps to rating "7", so its
                                        // display answer is HotelRatingDisplayAnswers[10 - 7],
                                        // index 3. The row still uses the success color and the
                                        // green cell slot.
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

                                        // A yellow rectangle choice maps to rating "3", giving
                                        // HotelRatingDisplayAnswers[10 - 3], index 7, and the
                                        // warning color.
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

                                        // A red rectangle choice maps to rating "1", giving
                                        // HotelRatingDisplayAnswers[10 - 1], index 9, the last of
                                        // the ten display positions used here.
                                        anserVal = "1";

                                        displayAns = _viewModel.HotelRatingDisplayAnswers[10 - Convert.ToInt32(anserVal)];

                                        _viewModel.SelectedHotelRatingDisplayAnswer = displayAns;
                                        _viewModel.SelectedHotelRatingAnswer = anserVal;

                                        cell.View.BackgroundColor = ConstantColors.DalvinorRedColor;

                                        _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.Red;

                                        break;
                                    // Transport circle cases store only the chosen string and the
                                    // circle color. Unlike the hotel rectangles, they derive no
                                    // numeric rating and no display answer.
                                    case AnswerBeingShown.TransportToGreenCircleAnswers:
                                        if (_viewModel.SelectedGreenTransportToViewCell != null)
                                        {
                                            _viewModel.SelectedGreenTransportToViewCell.View.BackgroundColor = Color.Default;
                                        }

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

            // A plain "X" label acts as the popup's close control. It uses the same dismiss
            // recognizer as the dimmed background.
            var closeLabel = new Label
            {
                Text = "X",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Medium : NamedSize.Large, typeof(Label))
            };

            // _okButton is created, styled and placed in the popup here, but this method attaches
            // no command or handler to it.
            _okButton = new Button { Text = "OK" };
            // The style is looked up by key in the application resources. The lookup throws if
            // BaseButtonStyle is not defined there.
            _okButton.Style = (Style)Application.Current.Resources["BaseButtonStyle"];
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

            // _popupBackground fills the popup area with the dark translucent color and centers
            // the frame in it. The list therefore appears as a dialog over a dimmed page.
            _popupBackground = new ContentView
            {
                BackgroundColor = ConstantColors.DarkTransparentBackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = _answerListViewFrame
            };

            // One recognizer instance is attached to both the background and the X label, so both
            // ways of closing do the same two things.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ActivityPopup.DismissPopup();
                    // Resetting to None after dismissing means that later binding-context changes
                    // restore no highlight until a shape tap sets a category again.
                    _currentAnswersBeingShown = AnswerBeingShown.None;
                })
            };

            _popupBackground.GestureRecognizers.Add(tapGestureRecognizer);
            closeLabel.GestureRecognizers.Add(tapGestureRecognizer);

            // Each colored shape follows the same pattern. Nothing happens before _infoFilled is
            // set, or when that color's answer list is null or empty. A single answer is recorded
            // without a popup. Two or more answers open the picker.
            RedHotelRatingRectangle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_infoFilled)
                    {
                        if (!_viewModel.HotelRedAnswers.IsNullOrEmpty())
                        {
                            if (_viewModel.HotelRedAnswers.Count > 1)
                            {
                                // The category must be set before the ItemsSource binding. Rows
                                // created for the new items raise BindingContextChanged, and that
                                // handler reads _currentAnswersBeingShown to restore the stored
                                // red choice.
                                _currentAnswersBeingShown = AnswerBeingShown.HotelRatingRedRectangleAnswers;
                                // The binding path is resolved against the list view's binding
                                // context. That context must be the view model for HotelRedAnswers
                                // to be found.
                                _answerListView.SetBinding(ListView.ItemsSourceProperty, "HotelRedAnswers");
                                // Width and Height are read when the tap happens, so the popup
                                // covers the page at its current size, starting at the top-left
                                // corner.
                                ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                            }
                            else
                            {
                                // With exactly one red answer the popup is skipped and that answer
                                // is stored directly. The rating comes from HotelRatingAnswers[9],
                                // the same index the red list path computes as 10 - 1.
                                _viewModel.HotelRectangleClicked = HotelTransportSurveyViewModel.RectangleColors.Red;
                                _viewModel.SelectedHotelRatingRectangleAnswer = _viewModel.HotelRedAnswers[0];
                                _viewModel.SelectedHotelRatingAnswer = _viewModel.HotelRatingAnswers[9];
                                // ToggelHotelSections(false) runs only on this single-answer path.
                                // Choosing a row from the popup stores the answer without toggling
                                // sections.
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
                                // A single yellow answer reads HotelRatingAnswers[7], which
                                // matches the 10 - 3 index used by the yellow list path.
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
                        // The white rectangle reads HotelGreenAnswers, the same list as the green
                        // rectangle. It differs only in the category it sets, the color it records
                        // and the rating index.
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
                                // A single white answer reads HotelRatingAnswers[3], which matches
                                // 10 - 7 in the white list path.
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
                                // A single green answer reads HotelRatingAnswers[0], which matches
                                // 10 - 10 in the green list path.
                                _viewModel.SelectedHotelRatingAnswer = _viewModel.HotelRatingAnswers[0];
                                ToggelHotelSections(false);
                            }
                        }
                    }
                })
            });

            // The general rectangle is not gated by _infoFilled. It only calls
            // ToggelHotelSections(true), the counterpart of the false calls made after
            // single-answer hotel choices.
            GeneralHotelRectangle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ToggelHotelSections(true);
                })
            });

            // Transport circles follow the hotel pattern with their own answer lists and
            // categories. A single-answer choice only stores the string and the circle color: no
            // rating index is read and no sections are toggled.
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

            // Each hidden comment area passes its own entry, editor and character-count label to
            // ShowCommentFieldAsync, so the hotel and both transport sections share one routine.
            // The async lambda is converted to an Action, so the Command does not wait for it. An
            // exception thrown after its first await surfaces on the UI synchronization context
            // rather than reaching the caller.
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

            // Only non-Android platforms get a Cancel toolbar item. This method attaches no
            // command or Clicked handler to it.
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
    }
}

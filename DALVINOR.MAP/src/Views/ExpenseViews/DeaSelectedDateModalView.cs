/*
 * Builds a modal for editing one selected date of a daily allowance expense, or a run of dates,
 * and shows it in the frame that ExpenseGeneralModalView provides. The constructor builds a Grid
 * whose rows depend on two flags: whether the modal covers several dates and whether the cost
 * center section is shown. Most controls bind to the inherited binding context, while the meal
 * switches for several dates bind straight to the items of the list that was passed in. The owner
 * sets the public commands, which run when the cost center field is tapped, when the location
 * entry is completed and when the modal is cancelled.
 */
using System;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Framework;
using Xamarin.Forms;

namespace DALVINOR.MAP.Views.ExpenseViews
{
    /// <summary>
    /// Each command member is checked for null before it runs, so an owner can leave any of them
    /// unset and the matching action does nothing.
    /// </summary>
    public class DeaSelectedDateModalView : ExpenseGeneralModalView
    {
        /// <summary>
        /// These strings are the titles of the two segments and are also compared in the segment
        /// command, so renaming one changes both the label and the visibility rule.
        /// </summary>
        private const string LocalText = "Local";
        private const string AwayText = "Away";

        /// <summary>
        /// Kept as a field so that OnParentSet can attach and detach its Completed handler after
        /// construction.
        /// </summary>
        private readonly Entry _locationValueEntry;

        public System.Windows.Input.ICommand CanceledCommand { get; set; }
        /// <summary>
        /// CostCenterTappedCommand and SaveSelectedDateCommand are plain fields rather than
        /// properties, so the owner has to assign them in code.
        /// </summary>
        public System.Windows.Input.ICommand CostCenterTappedCommand;
        public System.Windows.Input.ICommand SaveSelectedDateCommand;

        /// <summary>
        /// The modal takes 80% of the given size on a phone and 50% elsewhere; for example, a width
        /// of 400 gives 320 on a phone and 200 on a tablet.
        /// </summary>
        public DeaSelectedDateModalView(bool isMultiDay, bool showCostCenterPicker, double width, double height, System.Collections.Generic.List<DailyAllowanceExpenseDateDto> tempSelectedDates = null)
            : base(App.IsPhone ? width * 0.8 : width * 0.5, App.IsPhone ? height * 0.8 : height * 0.5)
        {
            // No BindingContext is set here, so every path without an explicit context resolves
            // against whatever context the view inherits from its parent.
            this.SetBinding(ModalTitleProperty, "SelectedDateModalTitle");

            var valueFontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Medium : NamedSize.Large, typeof(Label)) ;

            Label selectedDateLabel = null;
            // selectedDateLabel stays null for a single date; it is only added to the grid under
            // the same isMultiDay check.
            if (isMultiDay)
            {
                selectedDateLabel = new Label
                {
                    TextColor = ConstantColors.SecondaryColor,
                    FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Small : NamedSize.Medium, typeof(Label))
                };
                selectedDateLabel.SetBinding(Label.TextProperty, "SelectedDate.Date", stringFormat: "{0:MMMM d, yyyy}");
            }

            _locationValueEntry = new Entry
            {
                AutomationId = "DeaSelectedDateModalViewLocationValueEntry",
                Style = (Style)App.Current.Resources["ExpenseEntryStyle"],
                Keyboard = Keyboard.Text
            };
            // The binding is two-way, so text typed in the entry is written back to
            // SelectedDate.LocationValue.
            _locationValueEntry.SetBinding(Entry.TextProperty, "SelectedDate.LocationValue", BindingMode.TwoWay);

            var locationValueStack = new StackLayout
            {
                Spacing = App.IsPhone ? 5 : 10,
                Children =
                {
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        FontSize = valueFontSize,
                        Text = "Location",
                    },
                    _locationValueEntry
                }
            };

            // The location row starts hidden or shown according to IsSelectedDateAway, and the
            // segment command below can also change it.
            locationValueStack.SetBinding(IsVisibleProperty, "IsSelectedDateAway", BindingMode.TwoWay);

            var saveButton = new AnimatedButton
            {
                Text = "Save",
                AutomationId = "DeaSelectedDateModalViewSaveButton",
                Style = (Style)App.Current.Resources["BaseBorderedButtonStyle"],
                FontSize = valueFontSize,
                VerticalOptions = LayoutOptions.End,
            };

            // Save and Delete run different commands on the binding context for several dates and
            // for one date.
            if (isMultiDay)
            {
                saveButton.SetBinding(Button.CommandProperty, "SaveSelectedMultiDateCommand");
            }
            else
            {
                saveButton.SetBinding(Button.CommandProperty, "SaveSelectedDateCommand");
            }

            var deleteButton = new AnimatedButton
            {
                Text = "Delete",
                TextColor = ConstantColors.DalvinorRedColor,
                BorderColor = ConstantColors.DalvinorRedColor,
                AutomationId = "DeaSelectedDateModalViewDeleteButton",
                Style = (Style)App.Current.Resources["BaseBorderedButtonStyle"],
                FontSize = valueFontSize,
                VerticalOptions = LayoutOptions.End,
            };

            if (isMultiDay)
            {
                deleteButton.SetBinding(Button.CommandProperty, "DeleteSelectedMultiDateCommand");
            }
            else
            {
                deleteButton.SetBinding(Button.CommandProperty, "DeleteSelectedDateCommand");
            }

            var stateSegmentedButtonGroup = new SegmentedButtonGroup
            {
                AutomationId = "DeaSelectedDateModalViewLocalAwaySegmentedButtonGroup",
                CornerRadius = 3,
                HeightRequest = 40,
                Command = new Command(title =>
                {
                    // A null title hides the row, and so does the Local title; any other title,
                    // such as Away, shows it. Because the IsVisible binding above is two-way, a
                    // local change here is also pushed back to IsSelectedDateAway.
                    locationValueStack.IsVisible = title != null && ((string)title) != LocalText;
                }),
                SegmentedButtons = new System.Collections.ObjectModel.ObservableCollection<DALVINOR.MAP.Helpers.Controls.SegmentedButton>
                {
                    new DALVINOR.MAP.Helpers.Controls.SegmentedButton(LocalText, "DeaSelectedDateModalViewLocalSegmentedButton"),
                    new DALVINOR.MAP.Helpers.Controls.SegmentedButton(AwayText, "DeaSelectedDateModalViewAwaySegmentedButton"),
                }
            };

            // The selected segment index maps to the DeaLocationType enum through the converter,
            // so segment order must match the enum's integer values.
            stateSegmentedButtonGroup.SetBinding(SegmentedButtonGroup.SelectedIndexProperty, "SelectedDate.LocationType", BindingMode.TwoWay, EnumToIntConverter<DeaLocationType>.Instance);

            // The grid starts with five auto rows and two equal columns. Each branch below appends
            // the rows it needs, and every date adds one more row.
            var contentGrid = new Grid
            {
                RowSpacing = App.IsPhone ? 10 : 15,
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = GridLength.Star},
                    new ColumnDefinition{Width = GridLength.Star},
                },
            };

            // Row 0 holds the date heading for several dates and is empty for a single date. The
            // segments fill row 1 across both columns.
            if (isMultiDay) contentGrid.Children.Add(selectedDateLabel, 0, 2, 0, 1);
            contentGrid.Children.Add(stateSegmentedButtonGroup, 0, 2, 1, 2);
            // The three-argument Add takes the column and then the row, so this puts the location
            // stack in column 0, row 2.
            contentGrid.Children.Add(locationValueStack, 0, 2);

            // With a cost center, four rows are added, which gives nine rows (0 to 8). Rows 3 to 7
            // hold the cost center label, the picker, the purpose label, the purpose entry and the
            // meal question.
            if (showCostCenterPicker)
            {
                contentGrid.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto});
                contentGrid.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto});
                contentGrid.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto});
                contentGrid.RowDefinitions.Add(new RowDefinition{Height = GridLength.Auto});

                // This entry is disabled and input transparent. It only displays
                // SelectedCostCenterName, and taps pass through it to the ContentView placed in
                // the same cell.
                var costCenterPickerEntry = new Entry
                {
                    IsEnabled = false,
                    InputTransparent = true,
                    Placeholder = "Cost Center...",
                    Style = (Style)Application.Current.Resources["BaseEntryStyle"],
                };
                costCenterPickerEntry.SetBinding(Entry.TextProperty, "SelectedCostCenterName");

                // The ContentView fills the same grid cell as the picker entry and catches the tap
                // for it.
                var boarder = new ContentView
                {
                    ClassId = "CostCenterContentView",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // The tap passes the work to the owner through
                            // CostCenterTappedCommand; the view does no picking itself.
                            Command = new Command(() =>
                            {
                                CostCenterTappedCommand?.Execute(null);
                            }),
                        },
                    },
                };

                contentGrid.Children.Add(new Label { Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"], Text = "Cost Center" }, 0, 2, 3, 4);
                contentGrid.Children.Add(costCenterPickerEntry, 0, 2, 4, 5);
                contentGrid.Children.Add(boarder, 0, 2, 4, 5);
                contentGrid.Children.Add(new Label{Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"], Text = "Purpose"}, 0, 2, 5, 6);

                var purposeEntry = new Entry
                {
                    IsEnabled = true,
                    Style = (Style)Application.Current.Resources["ExpenseEntryStyle"],
                };
                purposeEntry.SetBinding(Entry.TextProperty, "Purpose");

                contentGrid.Children.Add(purposeEntry, 0, 2, 6, 7);

                // The question text uses "day(s)" when the modal covers several dates and "day"
                // for a single date.
                contentGrid.Children.Add(new Label{Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"], Text = isMultiDay ? "Did you have a business meal on the same day(s)? (excluding DALVINOR HQ catered/provided meals)" : "Did you have a business meal on the same day? (excluding DALVINOR HQ catered/provided meals)" }, 0, 2, 7, 8);
                if (isMultiDay)
                {
                    var numberOfDates = 0;
                    // When the list is null or empty, no date rows and no switches are added, and
                    // neither are the Save and Delete buttons.
                    if (tempSelectedDates.IsNotNullOrEmpty())
                    {
                        numberOfDates = 0;
                        for (var index = 0; index < tempSelectedDates.Count; index++)
                        {
                            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            // Date i goes in column 0 of row 8 + i; for example, three dates fill
                            // rows 8, 9 and 10.
                            contentGrid.Children.Add(new Label { Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"], Text = tempSelectedDates[index].Date.ToString("M/dd/yyyy") }, 0, 1, 8 + index, 9 + index);

                            // Each switch gets its own binding context, an anonymous wrapper
                            // around the list, so its binding reads the list item and not the
                            // page's context.
                            var mealSwitch = new ExtendedSwitch
                            {
                                IsEnabled = true,
                                HorizontalOptions = LayoutOptions.Start,
                                BindingContext = new { TempSelectedDates = tempSelectedDates},
                            };

                            // The indexed two-way path writes each toggle into OverlapBusinessMeal
                            // on the matching list item, so the caller's list holds the answers
                            // after the modal closes.
                            mealSwitch.SetBinding(Switch.IsToggledProperty, $"TempSelectedDates[{index}].OverlapBusinessMeal", BindingMode.TwoWay);

                            contentGrid.Children.Add(mealSwitch, 1, 2, 8 + index, 9 + index);
                        }
                        numberOfDates = tempSelectedDates.Count;
                        // The buttons go in row 9 plus the number of dates; with three dates that
                        // is row 12, and the grid adds rows beyond those defined as needed.
                        contentGrid.Children.Add(saveButton, 0, 9 + numberOfDates);
                        contentGrid.Children.Add(deleteButton, 1, 9 + numberOfDates);
                    }
                }
                else
                {
                    // For a single date only the first list item is shown. An empty or null list
                    // leaves the label without text, but the switch and buttons are still added.
                    contentGrid.Children.Add(new Label { Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"], Text = tempSelectedDates.IsNotNullOrEmpty() ? tempSelectedDates[0].Date.ToString("M/dd/yyyy") : null }, 0, 1, 8, 9);

                    var mealSwitch = new ExtendedSwitch
                    {
                        IsEnabled = true,
                        HorizontalOptions = LayoutOptions.Start,
                    };

                    // Here the switch binds to IsOverlappedBusinessMeal on the inherited context
                    // rather than to the list.
                    mealSwitch.SetBinding(Switch.IsToggledProperty, $"IsOverlappedBusinessMeal");

                    contentGrid.Children.Add(mealSwitch, 1, 2, 8, 9);
                    contentGrid.Children.Add(saveButton, 0, 9);
                    contentGrid.Children.Add(deleteButton, 1, 9);
                }
            }
            else
            {
                // Without a cost center, only two rows are added, which gives seven (0 to 6). The
                // purpose label and entry take rows 3 and 4, and the meal question takes row 5.
                contentGrid.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto});
                contentGrid.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto});
                contentGrid.Children.Add(new Label{Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"], Text = "Purpose"}, 0, 2, 3, 4);

                var purposeEntry = new Entry
                {
                    IsEnabled = true,
                    Style = (Style)Application.Current.Resources["ExpenseEntryStyle"],
                };
                purposeEntry.SetBinding(Entry.TextProperty, "Purpose");

                contentGrid.Children.Add(purposeEntry, 0, 2, 4, 5);
                contentGrid.Children.Add(new Label{Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"], Text = isMultiDay ? "Did you have a business meal on the same day(s)? (excluding DALVINOR HQ catered/provided meals)" : "Did you have a business meal on the same day? (excluding DALVINOR HQ catered/provided meals)" }, 0, 2, 5, 6);
                // The layout matches the cost center branch moved up two rows: date i is placed in
                // row 6 + i.
                if (isMultiDay)
                {
                    var numberOfDates = 0;
                    if (tempSelectedDates.IsNotNullOrEmpty())
                    {
                        numberOfDates = 0;
                        for (var index = 0; index < tempSelectedDates.Count; index++)
                        {
                            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            contentGrid.Children.Add(new Label { Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"], Text = tempSelectedDates[index].Date.ToString("M/dd/yyyy") }, 0, 1, 6 + index, 7 + index);

                            var mealSwitch = new ExtendedSwitch
                            {
                                IsEnabled = true,
                                HorizontalOptions = LayoutOptions.Start,
                                BindingContext = new { TempSelectedDates = tempSelectedDates},
                            };

                            mealSwitch.SetBinding(Switch.IsToggledProperty, $"TempSelectedDates[{index}].OverlapBusinessMeal", BindingMode.TwoWay);

                            contentGrid.Children.Add(mealSwitch, 1, 2, 6 + index, 7 + index);
                        }
                        numberOfDates = tempSelectedDates.Count;
                        // With two dates, the dates fill rows 6 and 7 and the buttons go in row 9.
                        contentGrid.Children.Add(saveButton, 0, 7 + numberOfDates);
                        contentGrid.Children.Add(deleteButton, 1, 7 + numberOfDates);
                    }
                }
                else
                {
                    // For a single date, the date label and switch go in row 6 and the buttons in
                    // row 7.
                    contentGrid.Children.Add(new Label { Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"], Text = tempSelectedDates.IsNotNullOrEmpty() ? tempSelectedDates[0].Date.ToString("M/dd/yyyy") : null }, 0, 1, 6, 7);

                    var mealSwitch = new ExtendedSwitch
                    {
                        IsEnabled = true,
                        HorizontalOptions = LayoutOptions.Start,
                    };

                    mealSwitch.SetBinding(Switch.IsToggledProperty, $"IsOverlappedBusinessMeal");

                    contentGrid.Children.Add(mealSwitch, 1, 2, 6, 7);
                    contentGrid.Children.Add(saveButton, 0, 7);
                    contentGrid.Children.Add(deleteButton, 1, 7);
                }
            }



            // The finished grid is given to the base modal as its content only after every row and
            // child has been added.
            ModalContent = contentGrid;
        }

        /// <summary>
        /// The Completed handler is removed first and added again only while the view has a parent.
        /// Re-parenting therefore never attaches it twice, and removing the view from its parent
        /// leaves it detached.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            _locationValueEntry.Completed -= OnLocationValueEntryCompleted;
            if (Parent != null)
            {
                _locationValueEntry.Completed += OnLocationValueEntryCompleted;
            }
        }

        /// <summary>
        /// Pressing Done in the location entry runs the SaveSelectedDateCommand field set by the
        /// owner, not the command bound to the Save button.
        /// </summary>
        void OnLocationValueEntryCompleted(object sender, EventArgs eventArgs)
        {
            SaveSelectedDateCommand?.Execute(null);
        }

        /// <summary>
        /// Cancel only forwards to CanceledCommand; the base implementation is not called.
        /// </summary>
        protected override void OnCancelClicked(object sender, EventArgs e)
        {
            CanceledCommand?.Execute(null);
        }
    }
}

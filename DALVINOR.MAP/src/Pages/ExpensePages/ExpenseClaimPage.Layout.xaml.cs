using System;
using System.Linq;
using System.Linq.Expressions;
using Acr.UserDialogs;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Views;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class ExpenseClaimPage : BaseCreateEditExpensePage
    {
#if false // another app's: its view model, reactive bindings and committee pages exist nowhere here; the constructor and OnCostCenterTapped repeat the base file's (README, "Not built here")
        /// <summary>
        /// Every member below reads the view model through this cast, so BindingContext must be an
        /// ExpenseViewModel whenever they run.
        /// </summary>
        private ExpenseViewModel ExpenseModel => (ExpenseViewModel)BindingContext;

        public ExpenseClaimPage()
        {
            InitializeComponent();
            // SetBindings reads ExpenseModel, so it relies on BindingContext already being an
            // ExpenseViewModel at this point.
            SetBindings();
            On<iOS>().SetUseSafeArea(true);
        }

        public bool IsEditMode
        {
            get => OriginalItem != null;
        }

        protected override void UpdatePage()
        {
            SetCommitteeDepartmentState();
            SetPeriodOfExpenseType();
        }

        private void SetCommitteeDepartmentState()
        {
            CostCenterEntry.Text = ExpenseModel.SelectedCommitteeDepartmentOtherName;

            // The selector is tappable when no expense type is chosen yet, or when the chosen type
            // is member provided.
            var isEnabled = ExpenseModel.SelectedExpenseType == null || ExpenseModel.SelectedExpenseType.IsMemberProvided;
            SetCommitteeDepartmentSelectorEnabled(isEnabled);
        }

        private void SetCommitteeDepartmentSelectorEnabled(bool isEnabled) {
            // Disabling clears every gesture recognizer on the selector, not only the one added
            // here.
            if (isEnabled) {
                CostCenterSelector.GestureRecognizers.Clear();
                CostCenterSelector.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnCostCenterTapped(null, null)) });
            } else
                CostCenterSelector.GestureRecognizers.Clear();
        }

        protected override void SetBindings()
        {
            base.SetBindings();

            SetBinding(CostCenterEntry, ExpenseModel.WhenAnyValue(x => x.SelectedCommitteeDepartmentOtherName), value => value.Text);
            // CleanString runs in both directions, so text is cleaned on its way to the view and
            // on its way back to the model.
            SetBinding(PurposeEntry, ExpenseModel.WhenAnyValue(x => x.Purpose), value => value.Text, vmToView: text => CleanString(text), viewToVm: text => CleanString(text));
            SetBinding(EndDateLabel, ExpenseModel.WhenAnyValue(x => x.EndDate), value => value.Text, vmToView: date => date.ToMAPDateDisplay());
            SetBinding(StartDateLabel, ExpenseModel.WhenAnyValue(x => x.StartDate), value => value.Text, vmToView: date => date.ToMAPDateDisplay());
            // The subscription is kept so it can be disposed later. It re-applies the period
            // section rule each time PeriodOfExpenseType changes.
            _periodOfExpenseTypeDisposable = ExpenseModel.WhenAnyValue(x => x.PeriodOfExpenseType).Subscribe(_ => SetPeriodOfExpenseType());
        }

        private void SetPeriodOfExpenseType() {
            // Only the SpecifiedByMember case changes anything. For other types the section keeps
            // its current state.
            if (ExpenseModel.PeriodOfExpenseType == PeriodOfExpenseType.SpecifiedByMember) {
                PeriodOfExpenseSelectorStack.BindingContext = ExpenseModel;
                // Visibility is bound to the opposite of SpecifiedByMember, so the section and
                // label are hidden straight away and show again only if the type changes.
                SetBinding(PeriodOfExpenseSection, ExpenseModel.WhenAnyValue(x => x.PeriodOfExpenseType), value => value.IsVisible, vmToView: type => type != PeriodOfExpenseType.SpecifiedByMember);
                SetBinding(PeriodOfExpenseLabel, ExpenseModel.WhenAnyValue(x => x.PeriodOfExpenseType), value => value.IsVisible, vmToView: type => type != PeriodOfExpenseType.SpecifiedByMember);
            }
        }

        public void OnCostCenterTapped(object sender, EventArgs eventArgs)
        {
            CommitteeDepartmentTypesPage cdtPage;
            var backgroundColor = ConstantColors.SecondaryColor;
            // A levy claim picks from committee departments. Any other claim picks from department
            // types. ToList hands the picker a snapshot, so later changes to the model collections
            // do not reach the open picker.
            if (ExpenseModel.IsLevy) {
                var selectedCommitteeDepartment = ExpenseModel.SelectedCommitteeDepartment;
                var committeeDepartments = ExpenseModel.CommitteeDepartments.ToList();

                cdtPage = new CommitteeDepartmentTypesPage(committeeDepartments, selectedCommitteeDepartment, backgroundColor);
            }
            else {
                var selectedCommitteeDepartmentType = ExpenseModel.SelectedCommitteeDepartmentType;
                var committeeDepartmentTypes = ExpenseModel.CommitteeDepartmentTypes.ToList();
             
                cdtPage = new CommitteeDepartmentTypesPage(committeeDepartmentTypes, selectedCommitteeDepartmentType, backgroundColor);
            }

            // Both handlers are attached because the picker raises one or the other, depending on
            // which list it was given.
            cdtPage.CommitteeDepartmentSelected += OnCommitteeSelected;
            cdtPage.CommitteeDepartmentTypeSelected += OnCommitteeTypeSelected;

            // Inside tabs, the picker goes onto the current tab's navigation stack, and the tab
            // bar takes the picker's colour until a selection resets it. Outside tabs, Parent must
            // be a NavigationPage, or the cast throws.
            if (Parent is TabbedPage tabbedPage) {
                tabbedPage.BarBackgroundColor = backgroundColor;
                ((NavigationPage)tabbedPage.CurrentPage).PushAsync(cdtPage, false);
            } else
                ((NavigationPage)Parent).PushAsync(cdtPage, false);
        }

        private void OnCommitteeSelected(object sender, SelectedCommitteeDepartmentEventArgs e) {
            ExpenseModel.SelectedCommitteeDepartment = e.SelectedItem;
            ResetParentNavBar();
        }

        private void OnCommitteeTypeSelected(object sender, SelectedCommitteeDepartmentTypeEventArgs e) {
            ExpenseModel.SelectedCommitteeDepartmentType = e.SelectedItem;
            ResetParentNavBar();
        }

        /// <summary>
        /// Go back the the default background color. The color is changed to ConstantColors.SecondaryColor when entering Committee Department Types page
        /// </summary>
        private void ResetParentNavBar() {
            // Only a tabbed parent had its bar colour changed, so only a tabbed parent is reset.
            if (Parent is TabbedPage tabbedPage)
                tabbedPage.BarBackgroundColor = ConstantColors.Transparent;
        }
#endif

        private ActivityIndicatorPopup ActivityPopup;
        private AbsoluteLayout SubmitClaimAbsoluteLayout;
        private ListView ExpenseListView;
        private Button SubmitClaimButton;

        /// <summary>
        /// Added (the page has no XAML): the claim header (ExpenseClaimHeaderTemplate) over the
        /// grouped expense list (rows from CreateClaimItemTemplate, .7) and the submit button,
        /// inside the busy popup, under the names the page's code uses. The group headers show
        /// LongName; .7's header template needs a markup library that exists nowhere here.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Expense Claim";
            Style = (Style)Application.Current.Resources["ExpenseContentPageStyle"];
            ExpenseListView = new ListView
            {
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = CreateClaimItemTemplate(),
                GroupDisplayBinding = new Binding("LongName")
            };
            ExpenseListView.SetBinding(ListView.ItemsSourceProperty, "GroupedGroups");
            SubmitClaimButton = new Button { Style = (Style)Application.Current.Resources["BaseButtonStyle"] };
            SubmitClaimButton.SetBinding(Button.TextProperty, "SubmitClaimButtonText");
            SubmitClaimButton.Clicked += OnSubmitClaimClicked;
            var content = new StackLayout
            {
                Padding = 10,
                Children = { (View)new ExpenseClaimHeaderTemplate { root = this }.LoadDataTemplate(), ExpenseListView, SubmitClaimButton }
            };
            AbsoluteLayout.SetLayoutBounds(content, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(content, AbsoluteLayoutFlags.All);
            SubmitClaimAbsoluteLayout = new AbsoluteLayout { Children = { content } };
            ActivityPopup = new ActivityIndicatorPopup { PageContent = SubmitClaimAbsoluteLayout };
            Content = ActivityPopup;
        }

        private sealed partial class ExpenseClaimHeaderTemplate
        {
            internal ExpenseClaimPage root;

            internal object LoadDataTemplate()
            {
                // The grid has eight auto-height rows and four equal columns. AddToGrid places
                // each part by row, column and span.
                var grid = new Grid
                {
                    Style = FindStyle("ExpenseGridStyle"),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // The entry only shows the chosen name. It is disabled and input transparent so
                // that taps reach the content view laid over the same cell.
                var costCenterEntry = new Entry
                {
                    IsEnabled = false,
                    InputTransparent = true,
                    Placeholder = "Cost Center...",
                    Style = FindStyle("BaseEntryStyle")
                };
                costCenterEntry.SetBinding(Entry.TextProperty, "SelectedCommitteeDepartmentOtherName");
                costCenterEntry.SizeChanged += root.OnEntrySizeChanged;

                var purposeEntry = new ExtendedEntry
                {
                    AutomationId = "ExpenseClaimPagePurposeEntry",
                    Style = FindStyle("BaseEntryStyle"),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                purposeEntry.SetBinding(Entry.TextProperty, "Purpose");

                // The name scope lets the two entries be found by the names "CostCenterEntry" and
                // "PurposeEntry".
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(grid, nameScope);
                nameScope.RegisterName("CostCenterEntry", costCenterEntry);
                costCenterEntry.StyleId = "CostCenterEntry";
                nameScope.RegisterName("PurposeEntry", purposeEntry);
                purposeEntry.StyleId = "PurposeEntry";

                var costCenterLabel = CreateRequiredLabel("Cost Center", costCenterEntry);
                AddToGrid(grid, costCenterLabel, 0, 0, 4);
                AddToGrid(grid, costCenterEntry, 1, 0, 3);

                var costCenterContentView = new ContentView
                {
                    ClassId = "CostCenterContentView",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var costCenterTap = new TapGestureRecognizer();
                costCenterTap.Tapped += root.OnCostCenterTapped;
                costCenterContentView.GestureRecognizers.Add(costCenterTap);
                // This view sits on the entry's cell (row 1, column 0, span 3). Because it is
                // added after the entry, it lies on top and receives the tap.
                AddToGrid(grid, costCenterContentView, 1, 0, 3);

                var purposeStack = new StackLayout();
                purposeStack.Children.Add(CreateRequiredLabel("Purpose", purposeEntry));
                purposeStack.Children.Add(purposeEntry);
                AddToGrid(grid, purposeStack, 3, 0, 3);

                var periodStartStack = CreatePeriodSection("Period Start", "FormattedPeriodOfExpenseStartDate",
                    "ExpenseClaimPagePeriodOfExpenseStartDateContentView", "StartDateType");
                AddToGrid(grid, periodStartStack, 4, 0, 2);

                var periodEndStack = CreatePeriodSection("Period End", "FormattedPeriodOfExpenseEndDate",
                    "ExpenseClaimPagePeriodOfExpenseEndDateContentView", "EndDateType");
                AddToGrid(grid, periodEndStack, 4, 2, 2);

                var separator = new BoxView { Style = FindStyle("HorizontalBoxViewSeparatorStyle") };
                AddToGrid(grid, separator, 5, 0, 4);

                var totalAmountStack = new StackLayout();
                totalAmountStack.Children.Add(new Label
                {
                    Text = "Total Amount",
                    Style = FindStyle("ExpenseHorizontalStartLabelStyle")
                });
                var totalAmountLabel = new ExtendedLabel
                {
                    Style = FindStyle("ExpenseHorizontalStartLabelStyle"),
                    VerticalOptions = LayoutOptions.Center
                };
                // "{0:C}" formats the total as currency in the current culture.
                totalAmountLabel.SetBinding(Label.TextProperty, new Binding("TotalAmount", stringFormat: "{0:C}"));
                totalAmountStack.Children.Add(totalAmountLabel);
                AddToGrid(grid, totalAmountStack, 6, 0, 2);

                var newExpenseButton = new Button
                {
                    Text = "+ New Expense Type",
                    AutomationId = "ExpenseClaimPageNewExpenseTypeButton",
                    Style = FindStyle("BaseButtonStyle"),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                newExpenseButton.Clicked += root.OnNewExpenseItem;
                AddToGrid(grid, newExpenseButton, 7, 0, 4);

                return grid;
            }

            private StackLayout CreatePeriodSection(string labelText, string datePath, string automationId, string styleId)
            {
                var stack = new StackLayout { VerticalOptions = LayoutOptions.End };
                stack.Children.Add(new Label
                {
                    Text = labelText,
                    Style = FindStyle("ExpenseHorizontalStartLabelStyle")
                });

                var dateGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
                };

                // The date entry is disabled and only displays the formatted date. Picking a date
                // goes through the tap on the overlay.
                var dateEntry = new Entry
                {
                    IsEnabled = false,
                    Style = FindStyle("BaseEntryStyle"),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                dateEntry.SetBinding(Entry.TextProperty, datePath);
                dateGrid.Children.Add(dateEntry, 0, 0);

                // Start and end sections share one tap handler, and the StyleId and AutomationId
                // passed in are all that tell them apart.
                var dateContentView = new ContentView
                {
                    AutomationId = automationId,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    StyleId = styleId
                };
                var dateTap = new TapGestureRecognizer();
                dateTap.Tapped += root.OnSelectDateTapped;
                dateContentView.GestureRecognizers.Add(dateTap);
                // The overlay goes into the same cell as the entry and is added last, so it covers
                // the entry and takes the taps.
                dateGrid.Children.Add(dateContentView, 0, 0);

                stack.Children.Add(dateGrid);
                return stack;
            }

            private Label CreateRequiredLabel(string text, View entry)
            {
                var label = new Label
                {
                    Text = text,
                    Style = FindStyle("ExpenseHorizontalStartLabelStyle")
                };

                // The trigger watches the entry's Text.Length through LengthTriggerConverter. The
                // result is compared with the string "False", so the converter's output must match
                // that exactly for the label to turn SecondaryColor.
                var emptyTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Text.Length", converter: LengthTriggerConverter.Instance, source: entry),
                    Value = "False"
                };
                emptyTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ConstantColors.SecondaryColor });
                label.Triggers.Add(emptyTrigger);

                return label;
            }

            private static void AddToGrid(Grid grid, View view, int row, int column, int columnSpan)
            {
                Grid.SetRow(view, row);
                Grid.SetColumn(view, column);
                Grid.SetColumnSpan(view, columnSpan);
                grid.Children.Add(view);
            }

            private Style FindStyle(string key)
            {
                // Page resources are checked first and application resources second. A key missing
                // from both throws from the application indexer, and a value that is not a Style
                // throws on the cast.
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return (Style)value;
                return (Style)Application.Current.Resources[key];
            }
        }
    }
}

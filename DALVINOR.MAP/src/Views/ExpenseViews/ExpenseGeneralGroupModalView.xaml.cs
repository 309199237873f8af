/*
 * Shows a modal list in which the user picks one cost-center entry from four groups: domiciles,
 * committees, departments and other. The constructor wraps the four input sequences into named
 * groups and binds the list to GroupedGroups. It then pre-selects an entry from its optional
 * arguments, where a matching typed argument overrides selectedCostCenter. A tap goes through
 * OnItemSelected, which keeps SelectedCostCenter plus at most one typed field set and highlighted,
 * then announces the choice through MessagingCenter. Search text swaps GroupedGroups between the
 * full groups and a filtered, name-sorted copy, and size changes recompute the shared button width
 * once the view has a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Views.ExpenseViews
{
    public partial class ExpenseGeneralGroupModalView : ContentView
    {
        /// <summary>
        /// Built in the constructor and set as BindingContext at its end; it holds the grouped
        /// lists, the unfiltered set used by search, and ButtonWidth.
        /// </summary>
        public readonly ExpenseListModalViewModel ViewModel;

        /// <summary>
        /// The change handler shows or hides SearchEntry. Bindable properties do not raise
        /// propertyChanged for their default value, so until ShowSearch is set, the entry's
        /// visibility is whatever the XAML gives it.
        /// </summary>
        public static readonly BindableProperty ShowSearchProperty = BindableProperty.Create(
            propertyName: nameof(ShowSearch),
            returnType: typeof(bool),
            declaringType: typeof(ExpenseGeneralGroupModalView),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, value, newValue) => ((ExpenseGeneralGroupModalView)bindable).SearchEntry.IsVisible = (bool)newValue);

        public bool ShowSearch
        {
            get => (bool)GetValue(ShowSearchProperty);
            set => SetValue(ShowSearchProperty, value);
        }

        /// <summary>
        /// Holds the selected entry of any group; the typed fields below repeat it only when its
        /// concrete type was determined.
        /// </summary>
        public BaseClaimGroup SelectedCostCenter;

        public OtherCostCenter SelectedOther;

        public Department SelectedDepartment;

        public Domicile SelectedDomicile;

        public Committee SelectedCommittee;

        /// <summary>
        /// True only while the constructor pre-selects, which makes OnItemSelected return at once.
        /// </summary>
        private readonly bool _skipItemSelectedEvent;

        public ExpenseGeneralGroupModalView(
            double widthRequest,
            double heightRequest,
            IEnumerable<Department> departmentList,
            IEnumerable<Committee> committeeList,
            IEnumerable<Domicile> domicileList,
            IEnumerable<OtherCostCenter> otherList,
            BaseClaimGroup selectedCommittee = null,
            BaseClaimGroup selectedDomicile = null,
            BaseClaimGroup selectedDepartment = null,
            BaseClaimGroup selectedOther = null,
            BaseClaimGroup selectedCostCenter = null)
        {
            // Initializing this here instead of in XAML
            ViewModel = new ExpenseListModalViewModel
            {
                GroupedDomiciles = new ListViewGroupedItems<BaseClaimGroup>(domicileList) { LongName = "Domiciles" },
                GroupedCommittees = new ListViewGroupedItems<BaseClaimGroup>(committeeList) { LongName = "Committees" },
                GroupedDepartments = new ListViewGroupedItems<BaseClaimGroup>(departmentList) { LongName = "Departments" },
                GroupedOthers = new ListViewGroupedItems<BaseClaimGroup>(otherList) { LongName = "Other" }
            };
            // The order of these adds sets the order of the sections on screen: Domiciles,
            // Committees, Departments, Other.
            ViewModel.GroupedGroups.Add(ViewModel.GroupedDomiciles);
            ViewModel.GroupedGroups.Add(ViewModel.GroupedCommittees);
            ViewModel.GroupedGroups.Add(ViewModel.GroupedDepartments);
            ViewModel.GroupedGroups.Add(ViewModel.GroupedOthers);
            // Kept so that OnSearchTextChanged can filter from the complete set and restore it
            // when the search is cleared.
            ViewModel.OriginalGroupedGroups = ViewModel.GroupedGroups;
            // Must run before RootFrame, ListParentGrid and ExpenseListView are touched, because
            // the XAML load creates them.
            InitializeComponent();
            RootFrame.WidthRequest = widthRequest;
            RootFrame.HeightRequest = heightRequest;
            ListParentGrid.RowSpacing = App.IsPhone ? 5 : 10;
            // The "GroupedGroups" path resolves against BindingContext, which is only assigned at
            // the end of the constructor.
            ExpenseListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "GroupedGroups");
            _skipItemSelectedEvent = true;
            // Looks up the Id in Committees, then Domiciles, then Departments, then Other, and the
            // first match wins. For example, if a committee and a department both have Id 7, the
            // committee is selected. Only SelectedCostCenter is set, because the entry's concrete
            // type is not checked here.
            if (selectedCostCenter != null)
            {
                var committeeGroup = ViewModel.GroupedGroups.FirstOrDefault(group => group.LongName == "Committees");
                var item = committeeGroup?.FirstOrDefault(committee => committee.Id == selectedCostCenter.Id) ??
                           ViewModel.GroupedGroups.FirstOrDefault(group => group.LongName == "Domiciles")
                               ?.FirstOrDefault(committee => committee.Id == selectedCostCenter.Id) ??
                           ViewModel.GroupedGroups.FirstOrDefault(group => group.LongName == "Departments")
                               ?.FirstOrDefault(committee => committee.Id == selectedCostCenter.Id) ??
                           ViewModel.GroupedGroups.FirstOrDefault(group => group.LongName == "Other")
                               ?.FirstOrDefault(committee => committee.Id == selectedCostCenter.Id);
                if (item != null)
                {
                    ExpenseListView.ScrollTo(item, ScrollToPosition.Start, true);
                    item.IsSelected = true;
                    SelectedCostCenter = item;
                    SelectedDomicile = null;
                    SelectedDepartment = null;
                    SelectedCommittee = null;
                    SelectedOther = null;
                }
            }
            // Only the first non-null typed argument is used, in the order committee, domicile,
            // department, other. When it matches, it replaces and un-highlights any entry chosen
            // through selectedCostCenter. When it does not match, the earlier choice stays.
            if (selectedCommittee != null)
            {
                var committeeItems = ViewModel.GroupedGroups.FirstOrDefault(group => group.LongName == "Committees");
                var committee = committeeItems?.FirstOrDefault(comm => comm.Id == selectedCommittee.Id);
                if (committee != null)
                {
                    if (SelectedCostCenter != null) SelectedCostCenter.IsSelected = false;
                    ExpenseListView.ScrollTo(committee, ScrollToPosition.Start, true);
                    committee.IsSelected = true;
                    SelectedCostCenter = committee;
                    // The cast holds because the Committees group was built from committeeList;
                    // the other branches rely on the same reasoning for their own groups.
                    SelectedCommittee = (Committee)committee;
                    SelectedDomicile = null;
                    SelectedDepartment = null;
                    SelectedOther = null;
                }
            } else if (selectedDomicile != null)
            {
                var domicileItems = ViewModel.GroupedGroups.FirstOrDefault(group => group.LongName == "Domiciles");
                var domicile = domicileItems?.FirstOrDefault(dom => dom.Id == selectedDomicile.Id);
                if (domicile != null)
                {
                    if (SelectedCostCenter != null) SelectedCostCenter.IsSelected = false;
                    ExpenseListView.ScrollTo(domicile, ScrollToPosition.Start, true);
                    domicile.IsSelected = true;
                    SelectedCostCenter = domicile;
                    SelectedDomicile = (Domicile)domicile;
                    SelectedDepartment = null;
                    SelectedCommittee = null;
                    SelectedOther = null;
                }
            } else if (selectedDepartment != null)
            {
                var departmentItems = ViewModel.GroupedGroups.FirstOrDefault(group => group.LongName == "Departments");
                var department = departmentItems?.FirstOrDefault(dept => dept.Id == selectedDepartment.Id);
                if (department != null)
                {
                    if (SelectedCostCenter != null) SelectedCostCenter.IsSelected = false;
                    ExpenseListView.ScrollTo(department, ScrollToPosition.Start, true);
                    department.IsSelected = true;
                    SelectedCostCenter = department;
                    SelectedDepartment = (Department)department;
                    SelectedDomicile = null;
                    SelectedCommittee = null;
                    SelectedOther = null;
                }
            } else if (selectedOther != null)
            {
                var otherItems = ViewModel.GroupedGroups.FirstOrDefault(group => group.LongName == "Other");
                var other = otherItems?.FirstOrDefault(oth => oth.Id == selectedOther.Id);
                if (other != null)
                {
                    if (SelectedCostCenter != null) SelectedCostCenter.IsSelected = false;
                    ExpenseListView.ScrollTo(other, ScrollToPosition.Start, true);
                    other.IsSelected = true;
                    SelectedCostCenter = other;
                    SelectedOther = (OtherCostCenter)other;
                    SelectedDomicile = null;
                    SelectedDepartment = null;
                    SelectedCommittee = null;
                }
            }
            // Re-enables tap handling once pre-selection is done; taps from the user are processed
            // from here on.
            _skipItemSelectedEvent = false;
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Unsubscribing first keeps repeated parent changes from attaching the handler twice. The
        /// handler stays attached only while the view has a parent, so removing the view detaches
        /// it.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            SizeChanged -= OnSizeChanged;
            if (Parent != null)
            {
                SizeChanged += OnSizeChanged;
            }
        }

        /// <summary>
        /// Button width is the frame width minus the cancel button and a 15-unit gap, capped at
        /// 400. For example, a frame of 600 with a cancel button of 120 gives 465, which becomes
        /// 400; a frame of 300 with a cancel button of 100 gives 185.
        /// </summary>
        private void OnSizeChanged(object o, EventArgs eventArgs)
        {
            var buttonWidth = RootFrame.Width - CancelButton.Width - 15;
            ViewModel.ButtonWidth = buttonWidth > 400 ? 400 : buttonWidth;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null item arrives when this handler clears SelectedItem at its end. Returning then
            // stops that reset from being treated as a new choice.
            if (e.SelectedItem == null || _skipItemSelectedEvent) return;

            // IsSelected drives the row background through FalseBoolToColorConverter. The
            // previously selected item of any type is cleared, so at most one typed field
            // and one highlighted row remain.
            if (SelectedCostCenter != null) SelectedCostCenter.IsSelected = false;
            // Each branch stores the tapped entry in SelectedCostCenter and in its typed field,
            // and clears and un-highlights the other typed fields. This keeps at most one typed
            // field set.
            if (e.SelectedItem is Domicile selectedDomicile)
            {
                SelectedCostCenter = selectedDomicile;
                SelectedCostCenter.IsSelected = true;
                if (SelectedCommittee != null)
                {
                    SelectedCommittee.IsSelected = false;
                    SelectedCommittee = null;
                }
                if (SelectedDepartment != null)
                {
                    SelectedDepartment.IsSelected = false;
                    SelectedDepartment = null;
                }
                if (SelectedOther != null)
                {
                    SelectedOther.IsSelected = false;
                    SelectedOther = null;
                }
                SelectedDomicile = selectedDomicile;
                SelectedDomicile.IsSelected = true;
            }
            else if (e.SelectedItem is Committee selectedCommittee)
            {
                SelectedCostCenter = selectedCommittee;
                SelectedCostCenter.IsSelected = true;
                if (SelectedDomicile != null)
                {
                    SelectedDomicile.IsSelected = false;
                    SelectedDomicile = null;
                }

                if (SelectedDepartment != null)
                {
                    SelectedDepartment.IsSelected = false;
                    SelectedDepartment = null;
                }

                if (SelectedOther != null)
                {
                    SelectedOther.IsSelected = false;
                    SelectedOther = null;
                }
                SelectedCommittee = selectedCommittee;
                SelectedCommittee.IsSelected = true;
            } else if (e.SelectedItem is OtherCostCenter selectedOthers)
            {
                SelectedCostCenter = selectedOthers;
                SelectedCostCenter.IsSelected = true;
                if (SelectedDomicile != null)
                {
                    SelectedDomicile.IsSelected = false;
                    SelectedDomicile = null;
                }

                if (SelectedDepartment != null)
                {
                    SelectedDepartment.IsSelected = false;
                    SelectedDepartment = null;
                }

                if (SelectedCommittee != null)
                {
                    SelectedCommittee.IsSelected = false;
                    SelectedCommittee = null;
                }
                SelectedOther = selectedOthers;
                SelectedOther.IsSelected = true;
            }
            else {
                // Any entry that is not a Domicile, Committee or OtherCostCenter is treated as a
                // Department here.
                SelectedCostCenter = (Department)e.SelectedItem;
                SelectedCostCenter.IsSelected = true;
                if (SelectedDomicile != null)
                {
                    SelectedDomicile.IsSelected = false;
                    SelectedDomicile = null;
                }

                if (SelectedCommittee != null)
                {
                    SelectedCommittee.IsSelected = false;
                    SelectedCommittee = null;
                }

                if (SelectedOther != null)
                {
                    SelectedOther.IsSelected = false;
                    SelectedOther = null;
                }
                SelectedDepartment = (Department)e.SelectedItem;
                SelectedDepartment.IsSelected = true;
            }

            // The message is sent after all the fields are updated, so a subscriber that reads
            // them sees the new choice. Resetting SelectedItem afterwards clears the list's own
            // selection, so the same row can be tapped again, while IsSelected keeps the row
            // coloured.
            MessagingCenter.Send(this, "ExpenseGroupModalItemSelected");
            ((ListView)sender).SelectedItem = null;
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty or whitespace-only search restores the full, unsorted groups.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ViewModel.GroupedGroups = ViewModel.OriginalGroupedGroups;
            }
            else
            {
                // Builds a fresh set of groups on each keystroke and never changes
                // OriginalGroupedGroups, so narrowing and widening the search both start from the
                // full data.
                var filtered =
                    new List<ListViewGroupedItems<BaseClaimGroup>>();
                foreach (var grouping in ViewModel.OriginalGroupedGroups)
                {
                    var newGrouping = new ListViewGroupedItems<BaseClaimGroup>
                    {
                        ShortName = grouping.ShortName,
                        LongName = grouping.LongName
                    };
                    foreach (var costCenter in grouping)
                    {
                        // The match is a case-insensitive substring test: "fin" matches "Finance"
                        // and "Board of FINANCE".
                        if (costCenter.Name.ToLowerInvariant()
                            .Contains(e.NewTextValue.ToLowerInvariant()))
                        {
                            newGrouping.Add(costCenter);
                        }
                    }

                    // A group with no matches is left out entirely, so its section header
                    // disappears from the list.
                    if (newGrouping.IsNotNullOrEmpty())
                    {
                        // The group is rebuilt from its matches sorted by Name, copying both names
                        // so the section header stays the same. The unfiltered view keeps the
                        // input order.
                        filtered.Add(
                            new ListViewGroupedItems<BaseClaimGroup>(newGrouping.OrderBy(costCenter => costCenter.Name)) { ShortName = grouping.ShortName, LongName = grouping.LongName });
                    }
                }
                // Replaces the bound collection. The IsSelected flags live on the shared entries,
                // so a highlighted entry stays highlighted when it appears in the filtered list.
                ViewModel.GroupedGroups = filtered;
            }
        }

        /// <summary>
        /// Only sends the cancel message; the selection fields are left as they are for any
        /// subscriber to read or ignore.
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "ExpenseModalCancel");
        }
    }
}

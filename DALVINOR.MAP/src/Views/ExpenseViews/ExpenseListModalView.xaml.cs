/*
 * Shows a modal list of either other expense types (searchable, with the current choice marked) or
 * dashboard expense types, fixed once by the list type given to the constructor. The constructor
 * builds and binds the view model, sizes the root frame and wires the list source. Picking a row
 * or pressing cancel is reported through MessagingCenter with this view as sender. Search text
 * filters the original other-expense list by case-insensitive substring and sorts the matches by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Views.ExpenseViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseListModalView : ContentView
    {
        /// <summary>
        /// Defaults to true; the change callback shows or hides the search entry directly.
        /// </summary>
        public static readonly BindableProperty ShowSearchProperty = BindableProperty.Create(
            nameof(ShowSearch),
            typeof(bool),
            typeof(ExpenseListModalView),
            true,
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) =>
            {
                var view = (ExpenseListModalView)bindable;
                view.SearchEntry.IsVisible = (bool)newValue;
            });

        private readonly bool _skipItemSelectedEvent;

        public readonly ExpenseListTypes ListType;
        public readonly ExpenseListModalViewModel ViewModel;

        public OtherExpenseTypeDto SelectedOtherExpenseType;

        public ExpenseListModalView(double widthRequest, double heightRequest,
            List<OtherExpenseTypeDto> otherExpenseList, List<DashBoardSquare> expenseTypes,
            OtherExpenseTypeDto selectedOtherExpense,
            ExpenseListTypes listType)
        {
            // Both lists start as the same list reference; search replaces OtherExpenseTypeList
            // with new lists and puts the original back when the text is cleared.
            ViewModel = new ExpenseListModalViewModel
            {
                ExpenseTypeList = expenseTypes,
                OtherExpenseTypeList = otherExpenseList,
                OriginalOtherExpenseTypeList = otherExpenseList
            };

            BindingContext = ViewModel;

            InitializeComponent();

            RootFrame.WidthRequest = widthRequest;
            RootFrame.HeightRequest = heightRequest;

            SelectedOtherExpenseType = selectedOtherExpense;
            ListType = listType;

            ListParentGrid.RowSpacing = App.IsPhone ? 5 : 10;

            // Blocks OnItemSelected while the constructor fills and preselects the list, so setup
            // sends no selection message; cleared again at the end of the constructor.
            _skipItemSelectedEvent = true;

            switch (listType)
            {
                case ExpenseListTypes.OtherExpenseTypes:
                    // Bound by property name rather than assigned, so the list view follows
                    // whatever list search leaves in the view model.
                    ExpenseListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(ViewModel.OtherExpenseTypeList));

                    if (selectedOtherExpense != null)
                    {
                        // Matched by Name, not by reference, so an item from another list instance
                        // is still found when the names are equal.
                        var selected = ViewModel.OtherExpenseTypeList.FirstOrDefault(expenseType =>
                            expenseType.Name == selectedOtherExpense.Name);

                        if (selected != null)
                        {
                            ExpenseListView.ScrollTo(selected, ScrollToPosition.MakeVisible, true);
                            selected.IsSelected = true;
                        }
                    }

                    break;

                case ExpenseListTypes.ExpenseTypes:
                    // Assigned once; search never filters this list.
                    ExpenseListView.ItemsSource = ViewModel.ExpenseTypeList;
                    break;
            }

            _skipItemSelectedEvent = false;
        }

        public bool ShowSearch
        {
            get => (bool)GetValue(ShowSearchProperty);
            set => SetValue(ShowSearchProperty, value);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Detaching first stops repeated parent changes from attaching the handler twice, and
            // leaves it detached once the view has no parent.
            SizeChanged -= OnSizeChanged;

            if (Parent != null)
                SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // Fills the frame minus the cancel button and a 15-unit gap, e.g. frame 300 and cancel
            // 80 gives 205.
            ViewModel.ButtonWidth = RootFrame.Width - CancelButton.Width - 15;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Null also arrives when the selection is reset below, so that reset sends no second
            // message.
            if (e.SelectedItem == null || _skipItemSelectedEvent)
                return;

            if (ListType == ExpenseListTypes.OtherExpenseTypes)
            {
                SelectedOtherExpenseType = (OtherExpenseTypeDto)e.SelectedItem;
                SelectedOtherExpenseType.IsSelected = true;
            }

            // Clearing the selection afterwards lets the same row be picked again.
            MessagingCenter.Send(this, "ExpenseModalItemSelected");

            ((ListView)sender).SelectedItem = null;
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text counts as empty and restores the full, unsorted original list.
            bool isTextEmpty = string.IsNullOrWhiteSpace(e.NewTextValue);
            if (ListType == ExpenseListTypes.OtherExpenseTypes)
            {
                if (isTextEmpty)
                {
                    ViewModel.OtherExpenseTypeList = ViewModel.OriginalOtherExpenseTypeList;
                    return;
                }

                // Typing "fu" keeps names such as "Fuel" and "Refund", ordered by name.
                ViewModel.OtherExpenseTypeList = new List<OtherExpenseTypeDto>(
                    ViewModel.OriginalOtherExpenseTypeList.Where(other =>
                            other.Name.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant()))
                        .OrderBy(other => other.Name));
            }
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            // The view does not close itself; closing is left to whoever receives this message.
            MessagingCenter.Send(this, "ExpenseModalCancel");
        }
    }
}

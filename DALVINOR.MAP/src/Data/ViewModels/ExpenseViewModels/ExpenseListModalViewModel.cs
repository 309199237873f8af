using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// The lists the expense pick-list modals show: expense types, other expense types, and the
    /// cost centres grouped by kind.
    /// </summary>
    public class ExpenseListModalViewModel : ViewModelBase
    {
        private List<OtherExpenseTypeDto> _otherExpenseTypeList;
        private List<ListViewGroupedItems<BaseClaimGroup>> _groupedGroups = new List<ListViewGroupedItems<BaseClaimGroup>>();
        private object _selectedItem;
        private double _buttonWidth;

        public List<DashBoardSquare> ExpenseTypeList { get; set; }

        public List<OtherExpenseTypeDto> OtherExpenseTypeList
        {
            get => _otherExpenseTypeList;
            set { _otherExpenseTypeList = value; OnPropertyChanged(); }
        }

        public List<OtherExpenseTypeDto> OriginalOtherExpenseTypeList { get; set; }

        public ListViewGroupedItems<BaseClaimGroup> GroupedDomiciles { get; set; }
        public ListViewGroupedItems<BaseClaimGroup> GroupedCommittees { get; set; }
        public ListViewGroupedItems<BaseClaimGroup> GroupedDepartments { get; set; }
        public ListViewGroupedItems<BaseClaimGroup> GroupedOthers { get; set; }

        public List<ListViewGroupedItems<BaseClaimGroup>> GroupedGroups
        {
            get => _groupedGroups;
            set { _groupedGroups = value; OnPropertyChanged(); }
        }

        public List<ListViewGroupedItems<BaseClaimGroup>> OriginalGroupedGroups { get; set; }

        public object SelectedItem
        {
            get => _selectedItem;
            set { _selectedItem = value; OnPropertyChanged(); }
        }

        public double ButtonWidth
        {
            get => _buttonWidth;
            set { _buttonWidth = value; OnPropertyChanged(); }
        }
    }
}

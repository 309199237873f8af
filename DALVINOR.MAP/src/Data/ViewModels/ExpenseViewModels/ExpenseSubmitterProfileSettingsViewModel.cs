using System.Collections.Generic;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// The profile of the member an expense is submitted for: the expense profile's fields plus
    /// the member's employee number and bid status.
    /// </summary>
    public class ExpenseSubmitterProfileSettingsViewModel : ExpenseProfileSettingsViewModel
    {
        private string _employeeNumber, _bidStatus;

        public string EmployeeNumber { get => _employeeNumber; set { _employeeNumber = value; OnPropertyChanged(); } }
        public string BidStatus { get => _bidStatus; set { _bidStatus = value; OnPropertyChanged(); } }

        public bool CanSaveExpenseSubmitterProfileSettings
        {
            get
            {
                var errors = new List<string>();
                if (string.IsNullOrWhiteSpace(EmployeeNumber) || EmployeeNumber.Trim().Length != 6)
                    errors.Add("Employee ID must have 6 characters.");
                return Validate(errors);
            }
        }
    }
}

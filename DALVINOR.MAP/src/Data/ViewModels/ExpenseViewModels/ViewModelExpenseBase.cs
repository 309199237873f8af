/*
 * Base for expense view models: holds the ExpenseIsEdited flag that subclass setters raise and
 * saves clear, a MaximumDate stored without time, validation and admin flags, a date-validation
 * helper, and the alert service passed to the base.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Service_Interfaces;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    public class ViewModelExpenseBase : ViewModelBase
    {
        #region Public Fields

        public readonly DateValidationHelper DateValidationHelper;
        public bool ExpenseIsEdited;

        /// <summary>
        /// Starts as today; every assignment through MaximumDate drops the time part.
        /// </summary>
        private DateTime _maximumDate = DateTime.Today;

        #endregion

        public DateTime MaximumDate
        {
            get => _maximumDate.Date;
            set
            {
                if (_maximumDate.Date == value.Date) return;
                _maximumDate = value.Date;
                OnPropertyChanged(nameof(MaximumDate));
            }
        }
        
        public bool HasValidationErrors { get; set; }
        public bool IsAdmin { get; set; }

        public ViewModelExpenseBase() : this(new AlertService()) {}

        public ViewModelExpenseBase(IAlertService alertService) : base(alertService)
        {
            DateValidationHelper = new DateValidationHelper();
            AlertService = alertService;
        }

        /// <summary>
        /// Always sets IsAdmin to false, doing so on a thread-pool task.
        /// </summary>
        public async Task CheckIsAdminAsync()
        {
            await Task.Run(() => IsAdmin = false);
        }

    }
}

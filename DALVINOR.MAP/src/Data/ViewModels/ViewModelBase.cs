using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Service_Interfaces;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Base of the view models: property change notification, the alert service and one
    /// cancellation token source for the request the view model is running.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IAlertService AlertService { get; set; }

        /// <summary>
        /// Null until ResetCancelTokenSource is first called.
        /// </summary>
        public CancellationTokenSource CancelTokenSource { get; private set; }

        public ViewModelBase() : this(new AlertService()) {}

        public ViewModelBase(IAlertService alertService)
        {
            AlertService = alertService;
        }

        /// <summary>
        /// Replaces the token source with a new one that also cancels itself after the request
        /// timeout.
        /// </summary>
        public void ResetCancelTokenSource()
        {
            CancelTokenSource = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
        }

        /// <summary>
        /// Cancels the running request. Returns false when there is none to cancel.
        /// </summary>
        public virtual bool CancelTasks()
        {
            if (CancelTokenSource == null || CancelTokenSource.IsCancellationRequested)
            {
                return false;
            }

            CancelTokenSource.Cancel();
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

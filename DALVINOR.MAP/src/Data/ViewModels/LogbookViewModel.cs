/*
 * Downloads the logbook PDF through the file service, saves it as "logbook.pdf" in device storage
 * with the backup-skip attribute set, and opens it in other apps on request. GetLatestLogbookAsync
 * checks storage permission, creates a timed cancellation source that CancelLogbookRequest can
 * also trigger, and fetches through PerformTaskAsync, which turns exceptions into failed results.
 * A false return leaves text in ValidationMessage for cancels and guards or in ValidationErrors
 * for failures, so callers read those properties afterwards.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ServiceResult = DALVINOR.MAP.Data.Models.ServiceResult;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class LogbookViewModel : ViewModelBase
    {
        private readonly IFileServices _fileService;
        private readonly IFileHelper _fileHelper;
        private ServiceResult _results;
        public bool LogbookExists;
        public string LogbookLocation;
        public bool IsInProgress { get; private set; }
        public string ValidationErrors { get; private set; }
        public string ValidationMessage { get; private set; }
        private CancellationTokenSource _cancellationTokenSource;
        private bool _userInitiatedCancel;

        public LogbookViewModel()
        {
            // Readonly fields are still null here, so these always create a FileServices and
            // resolve IFileHelper from the DependencyService.
            _fileService = _fileService ?? new FileServices();
            _fileHelper = _fileHelper ?? DependencyService.Get<IFileHelper>();
            // LogbookExists and LogbookLocation describe a previously saved copy; a successful
            // download sets them again.
            _fileHelper.Exists("logbook.pdf", doesExist => { LogbookExists = doesExist; });
            LogbookLocation = _fileHelper.ExternalStoragePathToFile("logbook.pdf");
        }

        /// <summary>
        /// Gets logbook from fileService, writes it out to specified device path, and sets the "skip iCloud Backup" attribute.
        /// </summary>
        /// <returns>True if successful, otherwise writes the error details to the class level ValidationError property.</returns>
        public async Task<bool> GetLatestLogbookAsync()
        {
            // Refuses to start a second permission prompt while one is open, reporting through
            // ValidationMessage rather than ValidationErrors.
            if (NetworkHelper.PermissionCheckInProgress)
            {
                ValidationMessage = $"Permission check is already in progress. Try again and contact the IT Help Desk if the problem persists.";
                return false;
            }

            var permissionsError = await NetworkHelper.CheckRequestPermissionWithErrorTextAsync<Permissions.StorageWrite>();
            if (permissionsError != null)
            {
                // The permission helper returns null when granted; otherwise its second entry is
                // the user-facing text, with a generic message when the array is shorter.
                ValidationErrors = permissionsError.Length >= 2 ? permissionsError[1] : "An unknown permissions error occurred. Please allow Storage permissions in your device's Application settings for the DALVINOR Mobile app.";
                return false;
            }

            // get a cancel token source to pass to FileService
            _userInitiatedCancel = false;
            // The source cancels itself after ConstantNetworkSettings.RequestTimeout and is
            // replaced on every call, so CancelLogbookRequest acts on the latest download.
            _cancellationTokenSource = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
            var completionToken = _cancellationTokenSource.Token;
            if (completionToken.IsCancellationRequested)
            {
                ValidationMessage = $"The Logbook download has been canceled.";
                return false;
            }

            // get the file
            _results = await PerformTaskAsync(ServiceResult.FileEnum.Logbook, completionToken);

            if (_results == null)
            {
                ValidationErrors = "No error was detected while retrieving the Logbook but the response is empty.";
                return false;
            }

            if (!_results.Result)
            {
                // Only a cancel through CancelLogbookRequest counts as a user cancel; a timeout
                // leaves _userInitiatedCancel false and is reported as an error.
                if (_results.Canceled && _userInitiatedCancel)
                    ValidationMessage = "The Logbook download has been canceled.";
                else
                    ValidationErrors = _results.ValidationErrors;
                return false;
            }

            if (_results.FileBytes is null)
            {
                ValidationErrors = "The returned Logbook file appears to be empty.";
                return false;
            }

            // save to device storage
            _fileHelper.WriteAllBytes("logbook.pdf", _results.FileBytes, filePath => {
                // The write callback receives the saved path, which replaces LogbookLocation, and
                // marks the file to be left out of device backups.
                LogbookExists = true;
                LogbookLocation = filePath;
                _fileHelper.SetSkipBackupAttribute(filePath, true);
            });
            
            // Always true here, since every failed result returned earlier.
            return _results.Result;
        }


        public async Task<string> ShowLogbookIn3RdPartyAppAsync(string filename = "logbook.pdf")
        {
            try
            {
                // Returns whatever text the helper gives; an exception is logged and turned into a
                // returned error message instead of being thrown.
                return await _fileHelper.OpenPdfIn3RdPartyAppAsync(filename);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                return exception.GetInnerExceptionsForDebugOrQa($"An exception occurred while trying to show the logbook.", "Try again and contact the IT Help Desk if the problem persists.");
            }
        }

        /// <summary>
        /// Runs synchronously despite its name, returning null on success or an error message; the
        /// open call is queued to the main thread, so the catch only sees errors from queuing, not
        /// from inside the queued action.
        /// </summary>
        public string SendLogbookToOpenWithMenuAsync(string filePath)
        {
            try
            {
                // if not running on UI thread will throw exception;
                Device.BeginInvokeOnMainThread(() => { _fileHelper.OpenWith3RdPartyAppsAsync(filePath); });
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                return exception.GetInnerExceptionsForDebugOrQa($"An exception occurred while trying to show options for opening the logbook.", "Try again and contact the IT Help Desk if the problem persists.");
            }

            return null;
        }

        public void CancelLogbookRequest()
        {
            // Does nothing when no download has started, after a previous cancel, or once the
            // timeout has fired, so the flag below marks only user cancels.
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested) return;
            _cancellationTokenSource.Cancel();
            // Dropping the source makes repeated calls no-ops until the next download.
            _cancellationTokenSource = null;
            _userInitiatedCancel = true;
        }

        /// <summary>
        /// Wraps the call to GetFileAsync in a try/catch
        /// </summary>
        private async Task<ServiceResult> PerformTaskAsync(ServiceResult.FileEnum fileType, CancellationToken cancellationToken)
        {
            // IsInProgress is true only while the service call runs; the finally block resets it
            // even when the call throws.
            IsInProgress = true;
            try
            {
                // A token already cancelled yields a failed result with Canceled false, so it is
                // reported as an error, not a user cancel.
                return !cancellationToken.IsCancellationRequested
                    ? await _fileService.GetFileAsync(fileType, cancellationToken)
                    : new ServiceResult() { Result = false, Canceled = false, FileType = fileType, ValidationErrors = "The Logbook download has been canceled." };
            }
            catch (Exception exception)
            {
                // Any exception, including one raised by cancellation, is logged and becomes a
                // failed result with Canceled false.
                Crashes.TrackError(exception);
                return new ServiceResult {
                    Result = false,
                    Canceled = false,
                    FileType = fileType,
                    ValidationErrors = exception.GetInnerExceptionsForDebugOrQa(
                        $"An error was thrown while attempting to download the Logbook", 
                        "Try again and contact the IT Help Desk if the problem persists.")
                };
            }
            finally
            {
                IsInProgress = false;
            }
        }
    }
}

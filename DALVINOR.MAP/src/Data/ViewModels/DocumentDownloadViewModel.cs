/*
 * Downloads one document through a file service and writes it to device storage, reporting every
 * failure through string properties instead of exceptions. GetDocumentAsync refuses to start while
 * a download or a permission check is running, then asks for storage write permission. It then
 * runs PerformTaskAsync under a CancellationTokenSource that times out after the network request
 * timeout. After checking the returned bytes, content type and name, it stores them in the public
 * fields and writes the bytes through the file helper. SaveDocumentToDbAsync reads ContentType
 * from that state, so it belongs after a successful download, and CancelDocumentRequest shares the
 * token source with the running download.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class DocumentDownloadViewModel : ViewModelBase
    {
        #region Private fields

        private readonly DALVINOR.MAP.Interfaces.Service_Interfaces.IFileServices _fileService;
        private readonly DALVINOR.MAP.Interfaces.Renderer_Interfaces.IFileHelper _fileHelper;

        private ServiceResult _results;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set by CancelDocumentRequest so that a result flagged Canceled is reported as a user
        /// cancel rather than as service errors.
        /// </summary>
        private bool _userInitiatedCancel;

        #endregion

        #region Public props

        public bool IsInProgress { get; private set; }
        public string ValidationErrors { get; private set; }
        public string ValidationMessage { get; private set; }

        #endregion

        #region Public fields for saving the doc

        public string FileName;
        public string DownloadDate;
        public string ContentType;

        #endregion

        #region ctor

        /// <summary>
        /// Resolves the platform IFileHelper through Xamarin DependencyService and creates a
        /// FileServices; the second constructor lets callers supply both instead.
        /// </summary>
        public DocumentDownloadViewModel() : this(DependencyService.Get<IFileHelper>(), new FileServices())
        {

        }

        public DocumentDownloadViewModel(IFileHelper fileHelper, DALVINOR.MAP.Interfaces.Service_Interfaces.IFileServices fileServices)
        {
            _fileHelper = fileHelper;
            _fileService = fileServices;

            IsInProgress = false;
            FileName = string.Empty;
            DownloadDate = string.Empty;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns true only when the service reports success and the bytes, content type and file
        /// name are all present; the return value reflects the service result, not the outcome of
        /// the storage callbacks below.
        /// </summary>
        public async Task<bool> GetDocumentAsync(string downloadUrl, FileType fileType)
        {
            if (IsInProgress)
            {
                ValidationMessage = "The document is already being downloaded.";
                return false;
            }

            //Check for pending permissions request
            if (NetworkHelper.PermissionCheckInProgress)
            {
                ValidationMessage = "Permission check is already in progress. Try again and contact the IT Help Desk if the problem persists.";
                return false;
            }

            //Check for storage write permissions
            var permissionResult = await NetworkHelper.CheckRequestPermissionWithErrorTextAsync<Permissions.StorageWrite>();

            //Permission request didn't result in granted permission. Return results for view to process
            if (permissionResult != null)
            {
                // A non-null result means permission was not granted; index 1 is read as the text
                // to show, so a shorter array falls back to the generic message.
                if (permissionResult.Length < 2)
                {
                    ValidationErrors = "An unknown permissions error occurred. Please allow Storage permissions in your device's Application settings for the DALVINOR Mobile app.";
                    return false;
                }

                ValidationErrors = permissionResult[1];
                return false;
            }

            // The source cancels itself once ConstantNetworkSettings.RequestTimeout elapses, and
            // CancelDocumentRequest can cancel it sooner through the shared field.
            _cancellationTokenSource = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
            var cancellationToken = _cancellationTokenSource.Token;

            if (cancellationToken.IsCancellationRequested)
            {
                ValidationMessage = "The download has been canceled.";
                return false;
            }

            _results = await PerformTaskAsync(ServiceResult.FileEnum.DalvinorFile, cancellationToken, downloadUrl);

            if (_results == null)
            {
                ValidationErrors = "No error was detected while retrieving the document but the response is empty.";
                return false;
            }

            if (!_results.Result)
            {
                // Canceled alone is not enough: unless CancelDocumentRequest set the flag, the
                // service's own ValidationErrors are shown.
                if (_results.Canceled && _userInitiatedCancel)
                {
                    ValidationMessage = "The download has been canceled.";
                    return false;
                }

                ValidationErrors = _results.ValidationErrors;
                return false;
            }

            if (_results.FileBytes == null)
            {
                ValidationErrors = "The returned document appears to be empty.";
                return false;
            }

            if (string.IsNullOrEmpty(_results.ContentType))
            {
                ValidationErrors = "The returned document file type is null or empty.";
                return false;
            }

            if (string.IsNullOrEmpty(_results.FileName))
            {
                ValidationErrors = "The returned document name cannot be determined.";
                return false;
            }

            // Spaces become underscores, so "Pay Scale.pdf" is stored as "Pay_Scale.pdf".
            FileName = _results.FileName.Replace(" ", "_");
            // "hh" is the 12-hour clock, so "tt" adds the AM/PM designator to keep morning and
            // evening stamps distinct.
            DownloadDate = DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt");
            ContentType = _results.ContentType;

            // The existence check passes the lower-cased name, while the delete and write below
            // use FileName as is.
            _fileHelper.Exists(FileName.ToLowerInvariant(), success =>
            {
                // An existing file with the same name is removed first so the new bytes replace
                // it.
                if (success)
                    _fileHelper.DeleteFile(FileName, null, fileType);

                _fileHelper.WriteAllBytes(FileName, _results.FileBytes, filePath =>
                {
                    _fileHelper.SetSkipBackupAttribute(filePath, true); //Set file attribute to prevent backups to iTunes/GDrive. Android does silent backups to Google Drive that cannot be turned off
                });
            });

            return _results.Result;
        }


        /// <summary>
        /// Thin wrapper that hands the work to DownloadHelper.
        /// </summary>
        public async Task DeleteDuplicateDocumentAsync(string filename, FileType fileType)
        {
            await DownloadHelper.DeleteDuplicateDocumentAsync(filename, fileType);
        }


        /// <summary>
        /// The file name is passed for both name arguments, and ContentType comes from the last
        /// successful GetDocumentAsync rather than a parameter.
        /// </summary>
        public async Task<BaseFile> SaveDocumentToDbAsync(string fileName, string downloadDate, FileType fileType)
        {
            return await DownloadHelper.SaveFileToDbAsync(fileName, fileName, downloadDate, ContentType, fileType);
        }


        /// <summary>
        /// Does nothing when no download was started or the source is already canceled; nulling the
        /// field afterwards makes a second call return early.
        /// </summary>
        public void CancelDocumentRequest()
        {
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
                return;
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = null;
            _userInitiatedCancel = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// IsInProgress is set for the duration of the service call and cleared in finally, so it
        /// also resets when an exception is thrown; exceptions are logged to App Center and
        /// returned as a failed result with Canceled false.
        /// </summary>
        private async Task<ServiceResult> PerformTaskAsync(ServiceResult.FileEnum fileType, CancellationToken cancellationToken, string downloadUrl)
        {
            IsInProgress = true;

            try
            {
                //Check for canceled
                if (cancellationToken.IsCancellationRequested)
                {
                    // A token that is already canceled produces a failure with Canceled false, so
                    // GetDocumentAsync reports it through ValidationErrors.
                    return new ServiceResult
                    {
                        Result = false,
                        Canceled = false,
                        FileType = fileType,
                        ValidationErrors = "The download has been canceled."
                    };
                }

                var results = await _fileService.GetFileAsync(fileType, cancellationToken, downloadUrl);
                return results;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                return new ServiceResult
                {
                    Result = false,
                    Canceled = false,
                    FileType = fileType,
                    ValidationErrors = ex.GetInnerExceptionsForDebugOrQa("An error was thrown while attempting to download the document.", "Try again and contact the IT Help Desk if the problem persists.")
                };
            }
            finally
            {
                IsInProgress = false;
            }
        }

        #endregion
    }
}

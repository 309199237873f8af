/*
 * Downloads a historical expense's receipt images, pre-approval images and attached PDFs from the
 * expense service, writes them to device storage and records their file names on the matching
 * local expense record. GetExpenseTypeFileAsync switches the button and outline to a red Cancel
 * state, calls the service with a token from the shared cancellation source, restores the idle
 * state and turns failures into ServiceErrors. On success SaveFilesAsync decodes each base64 entry
 * to a file, replaces slots in the record's comma-separated URI lists, updates the repository and
 * passes the response, now holding file names, to the caller's callback. Other members load Other
 * expense types and check, open or publish saved files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    public class HistoricalExpenseTypeViewModel : ViewModelExpenseBase
    {
        private readonly IFileHelper _fileHelper;
        private readonly INativeHelper _nativeHelper;
        private readonly IExpenseService _expenseService;
        /// <summary>
        /// Idle caption of the download button; GetExpenseTypeFileAsync swaps it for "Cancel" while
        /// a request runs and restores this value on every exit path.
        /// </summary>
        public const string DownloadAllButtonValue = "Download All Files";
        /// <summary>
        /// Reset to empty at the start of each public call and filled with a user-facing message
        /// whenever a call returns false.
        /// </summary>
        public string ServiceErrors { get; private set; }
        public bool ImageDownloadIsInProgress { get; private set; }
        public bool UserInitiatedCancel { get; set; }

        private Color _imageOutlineColor = Color.Black;
        public Color ImageOutlineColor
        {
            get { return _imageOutlineColor; }
            set
            {
                if (_imageOutlineColor != value)
                {
                    _imageOutlineColor = value;
                    OnPropertyChanged(nameof(ImageOutlineColor));
                }
            }
        }
        public List<OtherExpenseTypeDto> OtherExpenseTypes { get; set; }

        private string _downloadButtonText = DownloadAllButtonValue;
        public string DownloadAllButtonText
        {
            get { return _downloadButtonText; }
            set
            {
                if (_downloadButtonText != value)
                {
                    _downloadButtonText = value;
                    OnPropertyChanged(nameof(DownloadAllButtonText));
                }
            }
        }

        private Color _downloadButtonColor = ConstantColors.DalvinorBlueColor;
        public Color DownloadButtonColor
        {
            get { return _downloadButtonColor; }
            set
            {
                if (_downloadButtonColor != value)
                {
                    _downloadButtonColor = value;
                    OnPropertyChanged(nameof(DownloadButtonColor));
                }
            }
        }

        /// <summary>
        /// Starts as the default token, which is never cancelled, so the first download always
        /// reaches the service; after each check it is replaced from CancelTokenSource, so the
        /// cancellation check in GetExpenseTypeFileAsync reads whatever token was stored by the
        /// previous call.
        /// </summary>
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Parameterless constructor builds new ExpenseService and AlertService instances and
        /// resolves the file and native helpers through the Xamarin DependencyService.
        /// </summary>
        public HistoricalExpenseTypeViewModel() : this(new ExpenseService(), DependencyService.Get<IFileHelper>(),
            DependencyService.Get<INativeHelper>(), new AlertService())
        {
        }

        /// <summary>
        /// Injection constructor; the alert service goes to the base class, the other three
        /// services are kept for the download, file and gallery members.
        /// </summary>
        public HistoricalExpenseTypeViewModel(IExpenseService expenseService, IFileHelper fileHelper, INativeHelper nativeHelper, IAlertService alertService) : base(alertService)
        {
            _expenseService = expenseService;
            _fileHelper = fileHelper;
            _nativeHelper = nativeHelper;
        }

        /// <summary>
        /// Returns true when files were saved or the request was cancelled, and false with
        /// ServiceErrors set on any failure; the UI properties end in the idle state on every path.
        /// </summary>
        public async Task<bool> GetExpenseTypeFileAsync(ExpenseFileRequestDto fileRequest, Action<ExpenseFileRequestDto> onImageResponseSuccess)
        {
            ServiceErrors = string.Empty;
            DownloadAllButtonText = "Cancel";
            DownloadButtonColor = ConstantColors.DalvinorRedColor;
            ImageOutlineColor = ConstantColors.DalvinorRedColor;
            ImageDownloadIsInProgress = true;
            // A cancellation already requested on the stored token ends the call here: the idle
            // state is restored, "CancelledAsyncRequest" is broadcast and a fresh token is stored
            // so the next call can proceed.
            if (_cancellationToken.IsCancellationRequested)
            {
                DownloadAllButtonText = DownloadAllButtonValue;
                DownloadButtonColor = ConstantColors.DalvinorBlueColor;
                ImageOutlineColor = Color.Black;
                ImageDownloadIsInProgress = false;
                MessagingCenter.Send(this, "CancelledAsyncRequest");
                ResetCancelTokenSource();
                _cancellationToken = CancelTokenSource.Token;
                return true;
            }
            // The token passed to the service comes from a freshly reset source, so cancelling
            // through CancelTokenSource affects only this request.
            ResetCancelTokenSource();
            _cancellationToken = CancelTokenSource.Token;
            ServiceResult result;
            try
            {
                result = await _expenseService.GetExpenseFilesAsync(fileRequest, _cancellationToken);
            }
            catch (Exception)
            {
                ServiceErrors = $"An attempt to retrieve {fileRequest.ExpenseType} Expense {DocumentTypes.ToName(fileRequest.FileType)} failed for unknown reasons";
                return false;
            }
            finally
            {
                DownloadAllButtonText = DownloadAllButtonValue;
                DownloadButtonColor = ConstantColors.DalvinorBlueColor;
                ImageOutlineColor = Color.Black;
                ImageDownloadIsInProgress = false;
            }
            // A cancel flagged by the user takes priority over the service result, so even a
            // successful response is dropped and the call reports success after broadcasting the
            // cancel message.
            if(UserInitiatedCancel)
            {
				MessagingCenter.Send(this, "CancelledAsyncRequest");
                return true;
			}
            if (result.Result == false)
            {
                // A canceled service result that the user did not request is reported as a
                // timeout.
                if (result.Canceled)
                {
                    ServiceErrors = $"The {fileRequest.ExpenseType} Expense {DocumentTypes.ToName(fileRequest.FileType)} retrieval has timed out.";
                }
                else
                {
                    // Validation errors from the service are shown as given; the generic message
                    // is used only when none came back.
                    ServiceErrors = string.IsNullOrEmpty(result.ValidationErrors)
                        ? $"An unknown error occurred attempting to retrieve the {fileRequest.ExpenseType} Expense {DocumentTypes.ToName(fileRequest.FileType)}."
                        : result.ValidationErrors;
                }
                return false;
            }
            if (string.IsNullOrEmpty(result.JsonResponse))
            {
                ServiceErrors = $"The retrieved {fileRequest.ExpenseType} Expense {DocumentTypes.ToName(fileRequest.FileType)} data appears to be empty.";
                return false;
            }

            // ConfigureAwait(false) lets the rest of this method, including SaveFilesAsync and the
            // caller's callback, resume on a thread-pool thread rather than the UI thread.
            ExpenseFileRequestDto fileResponse = await Task.Run(() => JsonConvert.DeserializeObject<ExpenseFileRequestDto>(result.JsonResponse, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            })).ConfigureAwait(false);
            if (fileResponse == null)
            {
                ServiceErrors = $"The retrieved {fileRequest.ExpenseType} Expense {DocumentTypes.ToName(fileRequest.FileType)} data appears to be empty after deserializing it";
                return false;
            }
            // The response's FileType is overwritten with the requested one, so later messages and
            // the callback see the requested type whatever the JSON held.
            fileResponse.FileType = fileRequest.FileType;
            return await SaveFilesAsync(fileResponse, onImageResponseSuccess);
        }

        /// <summary>
        /// Only the "Business Meal" and "Other" types are saved; any other ExpenseType skips the
        /// switch and still invokes the callback and returns true. Only the first id in the id list
        /// is used to find the local record.
        /// </summary>
        private async Task<bool> SaveFilesAsync(ExpenseFileRequestDto fileResponse, Action<ExpenseFileRequestDto> onImageResponseSuccess)
        {

            switch (fileResponse.ExpenseType)
            {
                case "Business Meal":
                    var businessServiceId = fileResponse.BusinessMealExpenseIds[0];
                    // If no local record has this ServiceId, nothing is saved and false is returned.
                    var business = await App.BusinessMealExpenseRepo.GetAsync(m => m.ServiceId == businessServiceId);
                    if (business == null)
                    {
                        ServiceErrors = $"No local {fileResponse.ExpenseType} Expense was found to store the {DocumentTypes.ToName(fileResponse.FileType)}.";
                        return false;
                    }
                    // Each of the three file groups is independent: a group is written and the
                    // record updated only when its list has entries.
                    if (fileResponse.BusinessMealExpenseImages.IsNotNullOrEmpty())
                    {
                        //Calculate where to begin storing images if receipt number not -1
                        int receiptStartNumber = fileResponse.BusinessMealReceiptNumber != -1 ? fileResponse.BusinessMealReceiptNumber : 0;

                        var businessMealImageFileNames = new List<string>();
                        foreach (var imageString in fileResponse.BusinessMealExpenseImages)
                        {
                            var fileName = ExecuteImageFileSave(imageString, fileResponse.ExpenseNumber,
                                "BusinessMealExpense",
                                businessServiceId.ToString(), receiptStartNumber);

                            business.ReceiptUris = ProcessFileUris(fileName, business.ReceiptUris, receiptStartNumber);

                            businessMealImageFileNames.Add(fileName);
                            receiptStartNumber++;
                        }
                        // The base64 payloads are swapped for the saved file names so the callback
                        // receives names it can resolve on disk.
                        fileResponse.BusinessMealExpenseImages = businessMealImageFileNames;

                        // The record is persisted after each group, so groups saved before a later
                        // failure stay recorded.
                        await App.BusinessMealExpenseRepo.ExecuteSafeAsync(async () => await App.BusinessMealExpenseRepo.UpdateAsync(business), nameof(SaveFilesAsync));
                    }

                    if (fileResponse.BusinessMealExpensePreapprovalImages.IsNotNullOrEmpty())
                    {
                        //Calculate where to begin storing images if pre-approval image number not -1
                        int prevApprovalStartNumber = fileResponse.BusinessMealPreapprovalImageNumber != -1 ? fileResponse.BusinessMealPreapprovalImageNumber : 0;

                        var businessMealImageFileNames = new List<string>();
                        foreach (var imageString in fileResponse.BusinessMealExpensePreapprovalImages)
                        {
                            var fileName = ExecuteImageFileSave(imageString, fileResponse.ExpenseNumber,
                                "BusinessMealExpense",
                                $"{businessServiceId}_PreApproval", prevApprovalStartNumber);

                            business.PreApproval = ProcessFileUris(fileName, business.PreApproval, prevApprovalStartNumber);

                            businessMealImageFileNames.Add(fileName);
                            prevApprovalStartNumber++;
                        }
                        fileResponse.BusinessMealExpensePreapprovalImages = businessMealImageFileNames;

                        await App.BusinessMealExpenseRepo.ExecuteSafeAsync(async () => await App.BusinessMealExpenseRepo.UpdateAsync(business), nameof(SaveFilesAsync));
                    }

                    // An empty or missing attached-doc list leaves the switch here, so the
                    // callback below still runs with the image results.
                    if (!fileResponse.BusinessMealExpenseAttachedDocs.IsNotNullOrEmpty()) break;

                    //Calculate where to begin storing docs if doc number not -1
                    int docStartNumber = fileResponse.BusinessMealAttachedDocNumber != -1 ? fileResponse.BusinessMealAttachedDocNumber : 0;

                    var businessMealDocsFileNames = new List<string>();
                    foreach (var docString in fileResponse.BusinessMealExpenseAttachedDocs)
                    {
                        var fileName = ExecuteDocFileSave(docString, fileResponse.ExpenseNumber,
                            "BusinessMealExpense",
                            $"{businessServiceId}_Document", docStartNumber);

                        business.AttachedDocUris = ProcessFileUris(fileName, business.AttachedDocUris, docStartNumber);

                        businessMealDocsFileNames.Add(fileName);
                        docStartNumber++;
                    }
                    fileResponse.BusinessMealExpenseAttachedDocs = businessMealDocsFileNames;

                    await App.BusinessMealExpenseRepo.ExecuteSafeAsync(async () => await App.BusinessMealExpenseRepo.UpdateAsync(business), nameof(SaveFilesAsync));
                    break;

                case "Other":
                    // Mirrors the business-meal branch with receipts and attached documents only;
                    // this type has no pre-approval images.
                    var otherServiceId = fileResponse.OtherExpenseIds[0];
                    var other = await App.OtherExpenseRepo.GetAsync(m => m.ServiceId == otherServiceId);
                    if (other == null)
                    {
                        ServiceErrors = $"No local {fileResponse.ExpenseType} Expense was found to store the {DocumentTypes.ToName(fileResponse.FileType)}.";
                        return false;
                    }

                    if (fileResponse.OtherExpenseImages.IsNotNullOrEmpty())
                    {
                        //Calculate where to begin storing images if receipt number not -1
                        int receiptStartNumber = fileResponse.OtherReceiptNumber != -1 ? fileResponse.OtherReceiptNumber : 0;

                        var otherImageFileNames = new List<string>();
                        foreach (var imageString in fileResponse.OtherExpenseImages)
                        {
                            var fileName = ExecuteImageFileSave(imageString, fileResponse.ExpenseNumber,
                                "OtherExpense",
                                $"{otherServiceId}", receiptStartNumber);

                            other.ReceiptUris = ProcessFileUris(fileName, other.ReceiptUris, receiptStartNumber);

                            otherImageFileNames.Add(fileName);
                            receiptStartNumber++;
                        }
                        fileResponse.OtherExpenseImages = otherImageFileNames;

                        await App.OtherExpenseRepo.ExecuteSafeAsync(async () => await App.OtherExpenseRepo.UpdateAsync(other), nameof(SaveFilesAsync));
                    }

                    if (fileResponse.OtherExpenseAttachedDocs.IsNotNullOrEmpty())
                    {
                        //Calculate where to begin storing docs if doc number not -1
                        int otherDocStartNumber = fileResponse.OtherAttachedDocNumber != -1 ? fileResponse.OtherAttachedDocNumber : 0;

                        var otherDocsFileNames = new List<string>();
                        foreach (var docString in fileResponse.OtherExpenseAttachedDocs)
                        {
                            var fileName = ExecuteDocFileSave(docString, fileResponse.ExpenseNumber,
                                "OtherExpense",
                                $"{otherServiceId}_Document", otherDocStartNumber);

                            other.AttachedDocUris = ProcessFileUris(fileName, other.AttachedDocUris, otherDocStartNumber);

                            otherDocsFileNames.Add(fileName);
                            otherDocStartNumber++;
                        }
                        fileResponse.OtherExpenseAttachedDocs = otherDocsFileNames;

                        await App.OtherExpenseRepo.ExecuteSafeAsync(async () => await App.OtherExpenseRepo.UpdateAsync(other), nameof(SaveFilesAsync));
                    }

                    break;
            }

            onImageResponseSuccess.Invoke(fileResponse);
            return true;
        }

        /// <summary>
        /// The request gets its own timeout token rather than the shared download token, so
        /// cancelling a download does not stop this call.
        /// </summary>
        public async Task<bool> GetOtherExpenseTypeInfoAsync()
        {
            ServiceErrors = string.Empty;
            var serviceResult = await ExpenseHelpers.GetOtherExpenseTypeInfoAsync(new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);
            // On a null result or an error message the list falls back to local data, yet the call
            // still returns false with ServiceErrors set, so callers can tell the list is not
            // fresh.
            if (serviceResult == null)
            {
                ServiceErrors = "The results for Other Expense Type data is empty";
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }
            if (!string.IsNullOrEmpty(serviceResult.ErrorMessage))
            {
                ServiceErrors = serviceResult.ErrorMessage;
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }
            OtherExpenseTypes = serviceResult.ItemList;
            return true;
        }

        /// <summary>
        /// An empty local table falls back to the built-in default list, so OtherExpenseTypes is
        /// filled either way.
        /// </summary>
        public async Task GetLocalOtherExpenseTypesAsync()
        {
            var localOtherExpenseTypes = await App.OtherExpenseTypeRepo.AllAsync();
            OtherExpenseTypes = localOtherExpenseTypes.Count < 1 ? OtherExpenseTypeDto.GetDefaultOtherExpenseTypeList() : localOtherExpenseTypes;
        }

        /// <summary>
        /// Null or empty names return false without touching storage; other names are resolved
        /// through the same external storage path used when saving.
        /// </summary>
        public bool DoesFileExist(string fileSource)
        {
            if (string.IsNullOrEmpty(fileSource))
            {
                return false;
            }
            var path = ExternalDocumentStoragePathToFile(fileSource);
            return _fileHelper.Exists(path);
        }

        public string ExternalDocumentStoragePathToFile(string filename)
        {
            return _fileHelper.ExternalDocumentStoragePathToFile(filename);
        }

        public bool AddPhotoGalleryImage(string imagePath)
        {
            return _nativeHelper.AddPhotoGalleryImage(imagePath);
        }

        /// <summary>
        /// Android opens the file as a PDF in an outside app, other platforms use the generic open
        /// helper; both run on the main thread and are not awaited, so this returns before the
        /// document opens.
        /// </summary>
        public void OpenDocument(string path)
        {
            if (App.IsAndroid)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _fileHelper.OpenIn3RdPartyAppAsync(path, "application/pdf");
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _fileHelper.OpenWith3RdPartyAppsAsync(path);
                });
            }
        }

        private string ExecuteImageFileSave(string base64Image, string expenseNumber, string expenseType,
            string extraUniqueIdentifier, int index)
        {
            // Names follow ExpenseReceipt_{expenseNumber}_{expenseType}_{identifier}_{index}.jpg,
            // e.g. ExpenseReceipt_E1_BusinessMealExpense_42_0.jpg; an empty identifier drops its
            // segment and underscore.
            string fileName = $"ExpenseReceipt_{expenseNumber}_{expenseType}{(string.IsNullOrEmpty(extraUniqueIdentifier) ? string.Empty : "_" + extraUniqueIdentifier)  }_{index}.jpg";
            // The decoded bytes go to external document storage and the written file is marked to
            // skip device backup.
            _fileHelper.WriteAllBytes(_fileHelper.ExternalDocumentStoragePathToFile(fileName), Convert.FromBase64String(base64Image), (filePath) =>
            {
                _fileHelper.SetSkipBackupAttribute(filePath, skipBackup: true);
            });
            return fileName;
        }

        private string ExecuteDocFileSave(string base64Doc, string expenseNumber, string expenseType,
            string extraUniqueIdentifier, int index)
        {
            // Same layout as image names with the ExpenseDoc prefix and a .pdf extension, e.g.
            // ExpenseDoc_E1_BusinessMealExpense_42_Document_0.pdf.
            string fileName = $"ExpenseDoc_{expenseNumber}_{expenseType}{(string.IsNullOrEmpty(extraUniqueIdentifier) ? string.Empty : "_" + extraUniqueIdentifier)  }_{index}{".pdf"}";
            _fileHelper.WriteAllBytes(_fileHelper.ExternalDocumentStoragePathToFile(fileName), Convert.FromBase64String(base64Doc), (filePath) =>
            {
                _fileHelper.SetSkipBackupAttribute(filePath, skipBackup: true);
            });
            return fileName;
        }

        /// <summary>
        /// Replaces one entry of a ", "-separated list in place: "a, b, c" with index 1 and "x"
        /// gives "a, x, c". The list must already hold an entry at that index, and empty entries
        /// are dropped by the split, which shifts the positions of those after them.
        /// </summary>
        private static string ProcessFileUris(string fileName, string names, int index)
        {
            var namesArr = names.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            namesArr[index] = fileName;
            return String.Join(", ", namesArr);
        }
    }
}

/*
 * Runs the receipt menu for an other-expense entry. It first requires an expense type and a
 * non-blank amount. It then shows an action sheet whose options depend on whether a receipt image
 * is already attached. Each choice requests the device permissions it needs before calling the
 * view model to pick, take, remove or save an image. Progress and modal popups are opened and
 * closed on the main thread around that work. The method shares App.SkipPinCheck,
 * App.PhotoButtonClicked and _viewModel.ExpenseIsEdited with the rest of the app.
 */
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class OtherExpensePage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// A null image means the menu was opened without an attached receipt, so only options that
        /// add or list receipts are offered. Choices that break out of the switch reach the final
        /// line and mark the expense edited, while choices that return early do not.
        /// </summary>
        private async Task PhotoButtonOptionAsync(ListViewDocument image)
        {
            _uploadingDocIsInProgress = true;

            // Both checks add to the same message. If both fields are missing, the alert shows the
            // expense-type sentence, a newline, then the amount sentence; if only one is missing,
            // it shows just that sentence.
            var errorMessage = string.Empty;
            if (string.IsNullOrEmpty(_viewModel.SelectedOtherExpenseTypeName))
            {
                errorMessage = "You must pick an expense type before attaching an image.";
            }
            // The amount is tested after it passes through StripCurrencyString, so a value that is
            // blank after that call counts as missing.
            if (string.IsNullOrWhiteSpace(GeneralExtensions.StripCurrencyString(_viewModel.ExpenseAmount)))
            {
                errorMessage = string.Format("{0}You must enter an Expense Amount before attaching an image.",
                    string.IsNullOrEmpty(errorMessage) ? string.Empty : errorMessage + "\n");
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                await DisplayAlert("ERROR", errorMessage, "OK");
                return;
            }

            // The flags start false and every permission call below swallows its exceptions, so a
            // check that throws leaves its flag false and the case returns without doing anything.
            var storagePermissionGranted = false;
            var photosPermissionGranted = false;
            var cameraPermissionGranted = false;

            string action;
            // Every option label here must match a case label in the switch below word for word.
            // The save option's text depends on App.IsAndroid, and both variants have their own
            // case.
            if (image == null)
            {
                action = await DisplayActionSheet("Attach A Receipt", "Cancel", null,
                    "Photo Library", "Take a Photo", "View Attached Receipt List");
            }
            else
            {
                action = await DisplayActionSheet("Attach A Receipt", "Cancel", "Remove Receipt",
                    "Photo Library", "Take a Photo", "Open Image Viewer",
                    "Save to " + (App.IsAndroid ? "Photo Gallery" : "Camera Roll"));
            }

            // Pauses 200 ms after the action sheet returns and before any follow-up alert, picker
            // or popup opens.
            await Task.Delay(200);

            // A value that matches no case, including null, goes to default and still reaches the
            // final line that marks the expense edited.
            switch (action)
            {
                case "View Attached Receipt List":
                    // The receipt-list modal is built first, then shown full page from origin
                    // (0,0) at the page's Width and Height. VisibleModalViewType records which
                    // modal is open.
                    CreateReceiptListModalAction?.Invoke(DocumentTypes.Types.OtherExpenseReceipt);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                    });
                    VisibleModalViewType = ModalViewType.OtherReceiptList;
                    break;

                case "Photo Library":
                    // The library path checks storage-write permission and then photos permission,
                    // stopping at the first one that is not granted.
                    await Media.Instance.Initialize();
                    if (!Media.Instance.IsPickPhotoSupported)
                    {
                        await DisplayAlert("ERROR", "This device seems to be unable to pick photos at this time.", "OK");
                        return;
                    }

                    try
                    {
                        storagePermissionGranted = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                    }
                    catch (Exception)
                    {
                    }
                    if (!storagePermissionGranted)
                        return;

                    try
                    {
                        photosPermissionGranted = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.Photos>();
                    }
                    catch (Exception)
                    {
                    }
                    if (!photosPermissionGranted)
                        return;

                    if (App.IsAndroid)
                    {
                        // PhotoButtonClicked is set only on Android here, but the camera path
                        // below sets it on every platform.
                        App.PhotoButtonClicked = true;
                    }
                    Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
                    // SkipPinCheck is raised before the picker opens. This method lowers it again
                    // only on the failure path.
                    App.SkipPinCheck = true;

                    var pickResult = await _viewModel.PickPictureAsync(image);
                    // A failure is returned as "false:" followed by detail, which is appended to
                    // the alert. For example, "false:no file" becomes "An error occurred while
                    // selecting the picture:no file".
                    if (pickResult.StartsWith("false:"))
                    {
                        App.SkipPinCheck = false;
                        Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                        await DisplayAlert("ERROR", "An error occurred while selecting the picture:" + pickResult.Replace("false:", string.Empty), "OK");
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The count refresh and the popup dismissal share one main-thread block,
                        // so the indicator stays up until the receipt count has been updated.
                        _viewModel.RefreshDocumentCount(DocumentTypes.Types.OtherExpenseReceipt);
                        ActivityPopup.DismissPopup();
                    });
                    break;

                case "Take a Photo":
                    await Media.Instance.Initialize();
                    // Both photo-taking support and an available camera are required.
                    if (!Media.Instance.IsTakePhotoSupported || !Media.Instance.IsCameraAvailable)
                    {
                        await DisplayAlert("ERROR", "This device seems to be unable to take photos at this time.", "OK");
                        return;
                    }

                    try
                    {
                        // The camera path needs three grants in order: storage write, camera, then
                        // photos.
                        storagePermissionGranted = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                    }
                    catch (Exception)
                    {
                    }
                    if (!storagePermissionGranted)
                        return;

                    try
                    {
                        cameraPermissionGranted = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.Camera>();
                    }
                    catch (Exception)
                    {
                    }
                    if (!cameraPermissionGranted)
                        return;

                    try
                    {
                        photosPermissionGranted = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.Photos>();
                    }
                    catch (Exception)
                    {
                    }
                    if (!photosPermissionGranted)
                        return;

                    App.PhotoButtonClicked = true;
                    Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
                    App.SkipPinCheck = true;

                    var takeResult = await _viewModel.TakePictureAsync(image);
                    // Only the exact string "false" is treated as a failure here, unlike the
                    // prefix test used for the photo library.
                    if (takeResult == "false")
                    {
                        App.SkipPinCheck = false;
                        Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                        await DisplayAlert("ERROR", "An error occurred while taking the picture.", "OK");
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _viewModel.RefreshDocumentCount(DocumentTypes.Types.OtherExpenseReceipt);
                        ActivityPopup.DismissPopup();
                    });
                    break;

                case "Open Image Viewer":
                    if (image == null)
                        return;

                    // The file name's last two underscore-separated parts are joined with "_".
                    // Then ".jpg" is removed and the text is parsed as "yyyy-MM-dd_hh-mm-ss-tt"
                    // with the current culture, because the provider is null. The result is shown
                    // as a short date. A name with fewer than two parts makes the index negative
                    // and throws, and text that does not fit the format makes ParseExact throw.
                    var nameParts = image.Name.Split('_');
                    AssignReceiptViewerModalAction(
                        DateTime.ParseExact((nameParts[nameParts.Length - 2] + "_" + nameParts[nameParts.Length - 1]).Replace(".jpg", string.Empty), "yyyy-MM-dd_hh-mm-ss-tt", null).ToString("d"),
                        _viewModel.ExternalDocumentStoragePathToFile(image.Name));
                    CreateReceiptViewerModalAction?.Invoke();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                    });
                    VisibleModalViewType = ModalViewType.ImageViewer;
                    break;

                // Removal asks only for storage-write permission. It returns after setting
                // ExpenseIsEdited itself instead of breaking.
                case "Remove Receipt":
                    try
                    {
                        storagePermissionGranted = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                    }
                    catch (Exception)
                    {
                    }
                    if (!storagePermissionGranted)
                        return;

                    Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
                    // RemoveDocument runs on the calling thread, between the queued show and
                    // dismiss of the indicator.
                    _viewModel.RemoveDocument(DocumentTypes.Types.OtherExpenseReceipt, image, null);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _viewModel.RefreshDocumentCount(DocumentTypes.Types.OtherExpenseReceipt);
                        ActivityPopup.DismissPopup();
                    });
                    _viewModel.ExpenseIsEdited = true;
                    return;

                // Both labels share one case because the menu shows only one of them, chosen by
                // platform.
                case "Save to Camera Roll":
                case "Save to Photo Gallery":
                    if (image == null)
                        return;

                    try
                    {
                        storagePermissionGranted = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                    }
                    catch (Exception)
                    {
                    }
                    if (!storagePermissionGranted)
                        return;

                    try
                    {
                        photosPermissionGranted = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.Photos>();
                    }
                    catch (Exception)
                    {
                    }
                    if (!photosPermissionGranted)
                        return;

                    var imagePath = _viewModel.ExternalDocumentStoragePathToFile(image.Name);
                    // AddPhotoGalleryImage reports success as a bool. It is given the stored path
                    // of the attached file, and a success or error toast follows.
                    if (_viewModel.AddPhotoGalleryImage(imagePath))
                    {
                        App.SuccessToastConfig.Message = "The image was saved successfully.";
                        UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                    }
                    else
                    {
                        App.ErrorToastConfig.Message = "The image was not able to be saved.";
                        UserDialogsInstance.Instance.Toast(App.ErrorToastConfig);
                    }
                    break;

                case "Cancel":
                    return;

                default:
                    break;
            }

            // Reached by every choice that breaks out of the switch, including list, pick, take,
            // viewer, save and default.
            _viewModel.ExpenseIsEdited = true;
        }
    }
}

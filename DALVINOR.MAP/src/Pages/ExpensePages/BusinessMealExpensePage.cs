/*
 * Runs the attach menu for a business meal expense's receipt or pre-approval image and carries out
 * the chosen action. A meal amount must be entered before any menu appears. The menu's options
 * depend on whether an existing image was passed in. The button text picks one path: capture or
 * pick a photo through the view model, open a single-image viewer modal, open the attached-image
 * list modal, remove the image, or save it to the device gallery. These paths share page and app
 * state: the matching image control's IsLoading flag, VisibleModalViewType, App.SkipPinCheck and
 * App.PhotoButtonClicked.
 */
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class BusinessMealExpensePage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// The imageType picks the receipt or pre-approval control, labels and modals. A null image
        /// means nothing is selected yet, which shortens the menu.
        /// </summary>
        private async Task PhotoButtonOptionAsync(DocumentTypes.Types imageType, ListViewDocument image)
        {
            // The flag is set on entry, and this method only ever sets it to true.
            _uploadingDocIsInProgress = true;

            string actionToTake = string.Empty;
            bool isPhotoLibraryOrCameraAvailable, photoLibHasPermission, cameraHasPermission;

            // This label builds the menu text. It must give exactly "Receipt" or "Pre-Approval
            // Image" so the menu choices match the case labels below, such as "View Attached
            // Receipts".
            string localImageType = imageType == DocumentTypes.Types.BusinessReceipt ? "Receipt" : "Pre-Approval Image";

            // A meal amount that is empty or only whitespace after StripCurrencyString shows an
            // alert and returns before any menu opens, so nothing is refreshed or marked edited.
            if (string.IsNullOrWhiteSpace(_viewModel.MealAmount.StripCurrencyString()))
            {
                await DisplayAlert("ERROR", $"You must enter a Meal Amount before attaching a {imageType.ToString()}.", "OK");
                return;
            }

            // All three permission results start false, so a branch that never sets one treats it
            // as not granted.
            isPhotoLibraryOrCameraAvailable = photoLibHasPermission = cameraHasPermission = false;

            // Without an image the menu offers only library, camera and the attached list. With an
            // image it adds a destructive Remove button, the viewer and a save option whose text
            // depends on the platform.
            if (image == null)
            {
                actionToTake = await DisplayActionSheet($@"Attach A {localImageType}", "Cancel", null,
                    "Photo Library",
                    "Take a Photo",
                    $@"View Attached {localImageType}s"
                );
            }
            else
            {
                actionToTake = await DisplayActionSheet($@"Attach A {localImageType}", "Cancel", $@"Remove {localImageType}",
                    "Photo Library",
                    "Take a Photo",
                    "Open Viewer",
                    $@"Save to {(App.IsAndroid ? "Photo Gallery" : "Camera Roll")}"
                );
            }

            // The code waits 200 ms between the menu closing and whatever the chosen branch opens
            // next.
            await Task.Delay(200);

            // The cases match the literal button text, so a renamed label needs its case renamed
            // too. Text that matches no case falls through to the refresh and edit marking at the
            // end.
            switch (actionToTake)
            {
                case "Take a Photo":
                    // Media is initialized before its support flags are read.
                    await Media.Instance.Initialize();

                    if (!Media.Instance.IsTakePhotoSupported || !Media.Instance.IsCameraAvailable)
                    {
                        await DisplayAlert("ERROR", "This device seems to be unable to take photos at this time.", "OK");
                        return;
                    }

                    // Permissions are checked in the order storage write, camera, then photos. Any
                    // exception or denial returns at once, skipping the refresh at the end.
                    try
                    {
                        isPhotoLibraryOrCameraAvailable = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.StorageWrite>();
                    }
                    catch (Exception ex)
                    {
                        return;
                    }

                    if (!isPhotoLibraryOrCameraAvailable)
                    {
                        return;
                    }

                    try
                    {
                        cameraHasPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.Camera>();
                    }
                    catch (Exception ex)
                    {
                        return;
                    }

                    if (!cameraHasPermission)
                    {
                        return;
                    }

                    try
                    {
                        photoLibHasPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.Photos>();
                    }
                    catch (Exception ex)
                    {
                        return;
                    }

                    if (!photoLibHasPermission)
                    {
                        return;
                    }

                    // App.PhotoButtonClicked is set only on Android, just before the capture
                    // starts.
                    if (App.IsAndroid)
                    {
                        App.PhotoButtonClicked = true;
                    }

                    // The ternary picks the receipt or pre-approval control, and the update is
                    // sent to the main thread.
                    Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = true);
                    // SkipPinCheck is set before the camera opens. In this method it is reset to
                    // false only on the failure path.
                    App.SkipPinCheck = true;
                    string response = await _viewModel.TakePictureAsync(imageType, image);

                    // TakePictureAsync signals failure with exactly the string "false". Any other
                    // value counts as success.
                    if (response == "false")
                    {
                        App.SkipPinCheck = false;

                        Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = false);
                        await DisplayAlert("ERROR", "An error occurred while taking the image.", "OK");
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = false);
                    break;
                case "Photo Library":
                    await Media.Instance.Initialize();

                    if (!Media.Instance.IsPickPhotoSupported)
                    {
                        await DisplayAlert("ERROR", "This device seems to be unable to pick photos at this time.", "OK");
                        return;
                    }

                    try
                    {
                        isPhotoLibraryOrCameraAvailable = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.StorageWrite>();
                    }
                    catch (Exception ex)
                    {
                        return;
                    }

                    if (!isPhotoLibraryOrCameraAvailable)
                    {
                        return;
                    }

                    try
                    {
                        photoLibHasPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.Photos>();
                    }
                    catch (Exception ex)
                    {
                        return;
                    }

                    if (!photoLibHasPermission)
                    {
                        return;
                    }

                    if (App.IsAndroid)
                    {
                        App.PhotoButtonClicked = true;
                    }

                    Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = true);
                    App.SkipPinCheck = true;
                    string path = await _viewModel.PickPictureAsync(imageType, image);

                    // PickPictureAsync signals failure with a "false:" prefix followed by detail.
                    // For example, "false:cancelled" gives an alert ending in "cancelled" once the
                    // prefix is stripped.
                    if (path.StartsWith(@"false:"))
                    {
                        App.SkipPinCheck = false;

                        Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = false);
                        await DisplayAlert("ERROR", $@"An error occurred while selecting the image: {path.Replace(@"false:", string.Empty)}", "OK");
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = false);
                    break;
                case $@"Open Viewer":
                    {
                        if (image == null)
                        {
                            return;
                        }

                        // The last two underscore-separated parts of the file name hold the
                        // capture date and time. A name ending "_yyyy-MM-dd_hh-mm-ss-tt.jpg" is
                        // rejoined as "yyyy-MM-dd_hh-mm-ss-tt.jpg" before the extension is
                        // removed.
                        string[] receiptFileNameSplit = image.Name.Split('_');
                        string receiptFileDate = $@"{receiptFileNameSplit[receiptFileNameSplit.Length - 2]}_{receiptFileNameSplit[receiptFileNameSplit.Length - 1]}";
                        // Only a lowercase ".jpg" extension is removed. Any other suffix stays in
                        // the string and ParseExact throws.
                        receiptFileDate = receiptFileDate.Replace(@".jpg", string.Empty);
                        // A null provider means the current culture. In this format "hh" is a
                        // 12-hour hour and "tt" is the AM/PM designator, so the name must follow
                        // this exact pattern.
                        DateTime parsedReceiptDateTime
                            = DateTime.ParseExact(receiptFileDate, "yyyy-MM-dd_hh-mm-ss-tt", null);

                        // The viewer gets the date in the short "d" format and the image's full
                        // path in external storage. The creation action runs only if it has been
                        // assigned.
                        AssignReceiptViewerModalAction(imageType, parsedReceiptDateTime.ToString("d"), _viewModel.ExternalDocumentStoragePathToFile(image.Name));
                        CreateReceiptViewerModalAction?.Invoke();

                        Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = false);
                        // Setting the modal type after the viewer is built is what shows it.
                        VisibleModalViewType = ModalViewType.ImageViewer;
                        break;
                    }
                // Both list labels come from localImageType, so one case pair serves both image
                // types.
                case "View Attached Receipts":
                case "View Attached Pre-Approval Images":
                    {
                        // The list modal is built for this image type before the loading flag is
                        // set and the modal type chosen.
                        CreateReceiptListModalAction?.Invoke(imageType);
                        Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = true);

                        // Show the Receipt List Viewer Modal
                        VisibleModalViewType = imageType == DocumentTypes.Types.BusinessReceipt ? ModalViewType.BusinessReceiptList : ModalViewType.BusinessPreApprovalList;

                        break;
                    }
                case $@"Remove Receipt":
                case $@"Remove Pre-Approval Image":
                    {
                        // Removal needs an existing image, so a null image returns without any
                        // change.
                        if (image == null)
                        {
                            return;
                        }

                        try
                        {
                            // Only storage write permission is checked before removal, and the
                            // result is stored in cameraHasPermission.
                            cameraHasPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.StorageWrite>();
                        }
                        catch (Exception ex)
                        {
                            return;
                        }

                        if (!cameraHasPermission)
                        {
                            return;
                        }

                        Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = true);

                        // The document is removed, its count refreshed and the expense marked
                        // edited here, then the method returns. This skips the identical shared
                        // steps at the end.
                        _viewModel.RemoveDocument(imageType, image);
                        _viewModel.RefreshDocumentCount(imageType);
                        Device.BeginInvokeOnMainThread(() => (imageType == DocumentTypes.Types.BusinessReceipt ? ReceiptDocumentImage : PreApprovalDocumentImage).IsLoading = false);
                        _viewModel.ExpenseIsEdited = true;

                        return;
                    }
                // Both save labels are listed because the menu text depends on App.IsAndroid.
                case $@"Save to Camera Roll":
                case $@"Save to Photo Gallery":
                    {
                        if (image == null)
                        {
                            return;
                        }

                        try
                        {
                            // Saving needs storage write permission and then photos permission. A
                            // denial or exception at either step returns before any file is
                            // touched.
                            cameraHasPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.StorageWrite>();
                        }
                        catch (Exception ex)
                        {
                            return;
                        }

                        if (!cameraHasPermission)
                        {
                            return;
                        }

                        try
                        {
                            photoLibHasPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.Photos>();
                        }
                        catch (Exception ex)
                        {
                            return;
                        }

                        if (!photoLibHasPermission)
                        {
                            return;
                        }

                        // The image is read from the view model's external document storage path,
                        // built from its file name.
                        string dataPath = _viewModel.ExternalDocumentStoragePathToFile(image.Name);

                        // The result chooses between the success and error toast.
                        bool imageSaved = _viewModel.AddPhotoGalleryImage(dataPath);

                        if (imageSaved)
                        {
                            // The toast configs are shared App objects, so Message is overwritten
                            // before each toast is shown.
                            App.SuccessToastConfig.Message = "The image was saved successfully.";
                            UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                        }
                        else
                        {
                            App.ErrorToastConfig.Message = "The image was not able to be saved.";
                            UserDialogsInstance.Instance.Toast(App.ErrorToastConfig);
                        }

                        break;
                    }
                // Cancel returns without refreshing counts or marking the expense edited.
                case "Cancel":
                    return;
            }

            // This tail runs after the camera, library, viewer, list and save branches and after
            // unmatched text. Even branches that only view an image therefore refresh the count
            // and set ExpenseIsEdited.
            _viewModel.RefreshDocumentCount(imageType);
            _viewModel.ExpenseIsEdited = true;
        }
    }
}

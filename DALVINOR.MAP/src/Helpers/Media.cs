/*
 * Captures or picks a receipt photo with the media plugin and saves it under a generated name
 * built from the claim id, the expense type and subtype, and a UTC timestamp. It returns that
 * name, or an error, in an ImageReturn. Both paths initialize the plugin and set App.SkipPinCheck
 * before the camera or gallery opens. They dispose the MediaFile in a finally block and delete any
 * file already written when an exception occurs. Instance defaults lazily to CrossMedia.Current
 * but can be replaced.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public static class Media
    {
        private static readonly IFileHelper FileHelper;

        static Media()
        {
            FileHelper = DependencyService.Get<IFileHelper>();
        }

        private static IMedia _media;
        /// <summary>
        /// The getter caches CrossMedia.Current on first use. The setter lets another IMedia be
        /// supplied.
        /// </summary>
        public static IMedia Instance
        {
            get => _media ?? (_media = CrossMedia.Current);
            set => _media = value;
        }

        public static async Task<ImageReturn> TakePictureAsync(int expenseClaim, string expenseType, string subExpenseType ="")
        {
            await Instance.Initialize();

            MediaFile file = null;
            string filePath = string.Empty;
            // For example, claim 42 and type "Meal" give "ExpenseReceipt_42_Meal_" followed by a
            // 12-hour UTC time with AM/PM, to the second.
            string imageName = $"ExpenseReceipt_{expenseClaim}_{expenseType}{subExpenseType}_{DateTime.UtcNow:yyyy-MM-dd_hh-mm-ss-tt}.jpg";
            try
            {
                // Set before control passes to the camera and not reset in this method.
                App.SkipPinCheck = true;
                file = await Instance.TakePhotoAsync(
                    new StoreCameraMediaOptions
                    {
                        Name = imageName,
                        DefaultCamera = CameraDevice.Rear,
                        AllowCropping = false, //currently not available on Android
                        CompressionQuality = 85,
                        SaveToAlbum = false,
                        SaveMetaData = true, //this is the default
                        PhotoSize = PhotoSize.Large
                    });

                if (file == null)
                {
                    // "notfalse" marks a cancelled capture, apart from the "false" returned when
                    // an exception occurs.
                    return new ImageReturn { Error = "notfalse" };
                }

                //update local file name to what we expect
                filePath = file.Path;
                var fileName = FileHelper.GetFileNameFromPath(filePath);
                // Moves the file when the plugin saved it under a different name, so the stored
                // name matches imageName.
                if (fileName != imageName)
                {
                    var folder = FileHelper.GetDirectoryNameFromPath(filePath);
                    var newPath = FileHelper.CombinePath(folder, imageName);
                    FileHelper.MoveFile(filePath, newPath);
                    filePath = newPath;
                }

                // On Android the file is also copied into external document storage with
                // overwrite, and filePath then points to that copy.
                if(App.IsAndroid){
                    //this is such a hack, but I can't get the camera to assign the file name upon capture
                    filePath = FileHelper.CopyFile(filePath, FileHelper.ExternalDocumentStoragePathToFile(imageName), true);
                }
                

            } catch (Exception){
                // filePath stays empty until the plugin returns a file, so cleanup runs only once
                // a path is known.
                if (!string.IsNullOrEmpty(filePath))
                {
                    FileHelper.DeleteFile(filePath);
                }
                return new ImageReturn{Error = "false"};
            }
            finally
            {
                // Runs on every exit, including the early cancel return.
                file?.Dispose();
            }

            // Applied to the final path, which on Android is the copy.
            FileHelper.SetSkipBackupAttribute(filePath, true);

            return new ImageReturn {ImageName = imageName};
        }

        public static async Task<ImageReturn> PickPictureAsync(int expenseClaim, string expenseType, string subExpenseType ="")
        {
            await Instance.Initialize();

            MediaFile file = null;
            var filePath = string.Empty;
            var imageName = string.Empty;

            try
            {
                App.SkipPinCheck = true;
                file = await Instance.PickPhotoAsync(
                    new PickMediaOptions
                    {
                        CompressionQuality = 85,
                        PhotoSize = PhotoSize.Large
                    });

                if (file == null)
                {
                    return new ImageReturn { Error = "notfalse" };
                }

                // The name is generated only after a photo has been chosen.
                imageName = $"ExpenseReceipt_{expenseClaim}_{expenseType}{subExpenseType}_{DateTime.UtcNow:yyyy-MM-dd_hh-mm-ss-tt}.jpg";

                // The picked file is copied into external document storage with overwrite, and the
                // backup-skip flag is set on the copy.
                filePath = FileHelper.CopyFile(file.Path, FileHelper.ExternalDocumentStoragePathToFile(imageName), true);
                FileHelper.SetSkipBackupAttribute(filePath, true);

            } catch (Exception ex){
                if (!string.IsNullOrEmpty(filePath))
                {
                    FileHelper.DeleteFile(filePath);
                }

                // Any failure is reported, whether or not a file was already picked.
                return new ImageReturn { Error = ex.GetInnerExceptionsForDebugOrQa("false: ", null) };

            }
            finally
            {
                file?.Dispose();
            }

            // imageName is non-empty here, because a cancel or an exception has already returned.
            return new ImageReturn{ImageName = imageName };
        }
    }
}

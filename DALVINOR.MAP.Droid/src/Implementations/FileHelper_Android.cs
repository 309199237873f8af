using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Environment = Android.OS.Environment;
using FileProvider = AndroidX.Core.Content.FileProvider;
using Uri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(FileHelper_Android))]
namespace DALVINOR.MAP.Droid.Implementations
{
    /// <summary>
    /// Android implementation of IFileHelper. Plain file names resolve under the app's external
    /// files directory unless a full path or FileType says otherwise.
    /// </summary>
    public class FileHelper_Android : IFileHelper
    {
        /// <summary>
        /// Captures the current activity when DependencyService resolves the helper.
        /// </summary>
        public FileHelper_Android() : this(CrossCurrentActivity.Current.Activity) { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileHelper_Android"/> class.
        /// </summary>
        /// <param name="context">Context object that is needed to accomplish task completion.</param>
        public FileHelper_Android(Context context)
        {
            Context = context;

        }
        /// <summary>
        ///     Gets or sets the context object instance the file helper will need.
        /// </summary>
        protected Context Context { get; private set; }

        /// <summary>
        /// Sets a value indicating whether [skip backup attribute].
        /// This method is not used by the Android version of the FileHelper.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="skipBackup">if set to <c>true</c> [skip backup].</param>
        public void SetSkipBackupAttribute(string filename, bool skipBackup)
        {
            // This method is not used by the Android version of the FileHelper.
        }

        /// <summary>
        /// Determines whether the specified filename exists.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="completed">The callback to use when finished.</param>
        public void Exists(string filename, Action<bool> completed)
        {
            // GetExternalFilesDir needs no storage permission, but it can return null when
            // external storage is unavailable, which throws here.
            bool exists = System.IO.File.Exists(ExternalStoragePathToFile(filename));
            completed?.Invoke(exists);
        }

        /// <summary>
        /// Determines whether the specified filename exists.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="isFullPath">Indicates whether the passed in filename param value is, or is not, the full path to the file.</param>
        public bool Exists(string filename, bool isFullPath)
        {
            return System.IO.File.Exists(isFullPath ? filename : ExternalStoragePathToFile(filename));
        }

        /// <summary>
        /// Searches the specified search pattern.
        /// </summary>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="completed">The callback to use when finished.</param>
        public void Search(string searchPattern, Action<string[]> completed)
        {
            // Only the top level of the external files directory is searched; subfolders are not
            // included.
            var files = Directory.GetFiles(ExternalStoragePathToFile(), searchPattern);

            completed?.Invoke(files);
        }

        /// <summary>
        /// Writes all text.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="text">The text.</param>
        /// <param name="completed">The callback to use when finished.</param>
        public void WriteAllText(string filename, string text, Action completed)
        {
            System.IO.File.WriteAllText(ExternalStoragePathToFile(filename), text);

            completed?.Invoke();
        }

        /// <summary>
        /// Writes all text.
        /// </summary>
        /// <param name="fullPath">The full path to which to write to.</param>
        /// <param name="text">The text to write.</param>
        public void WriteAllText(string fullPath, string text)
        {
            System.IO.File.WriteAllText(fullPath, text);
        }

        /// <summary>
        /// Reads all text.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="completed">The callback to use when finished.</param>
        public void ReadAllText(string filename, Action<string> completed)
        {
            var text = System.IO.File.ReadAllText(ExternalStoragePathToFile(filename));

            completed?.Invoke(text);
        }

        /// <summary>
        /// Reads all text.
        /// </summary>
        /// <param name="filename">The Filename.</param>
        /// <param name="isFullPath">Indicates whether the passed in filename param value is, or is not, the full path to the file.</param>
        public string ReadAllText(string filename, bool isFullPath)
        {
            return System.IO.File.ReadAllText(isFullPath ? filename : ExternalStoragePathToFile(filename));
        }

        /// <summary>
        /// Writes all bytes.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="bytes">The bytes.</param>
        /// <param name="completed">The callback to use when finished.</param>
        public void WriteAllBytes(string filename, byte[] bytes, Action<string> completed)
        {
            var fullPath = ExternalStoragePathToFile(filename);
            // WriteAllBytes replaces an existing file of the same name completely.
            System.IO.File.WriteAllBytes(fullPath, bytes);

            completed?.Invoke(fullPath);
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="filename">The name of the file to delete.</param>
        /// <param name="completed">The callback to use when finished.</param>
        /// <param name="fileType">Type of directory where the file is located.</param>
        public void DeleteFile(string filename, Action completed, FileType fileType = FileType.None)
        {
            // FileType.None means the external files directory; other types are routed through
            // GetPathForFileType. File.Delete does nothing if the file does not exist.
            System.IO.File.Delete(fileType == FileType.None
                ? ExternalStoragePathToFile(filename)
                : GetPathForFileType(fileType, filename));
            completed?.Invoke();
        }

        /// <summary>
        /// Creates a fully qualified path to where a file is located, 
        /// or is to be located, on an android device for external files.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <returns>Fully qualified path to (where) a file is located, or is to be located.</returns>
        public string ExternalStoragePathToFile(string filename = null)
        {
            string path = Context.GetExternalFilesDir(null).AbsolutePath;
            // An empty or null name returns the directory itself. Path.Combine returns the name
            // unchanged if it is already rooted, e.g. "/a/b.txt".
            return string.IsNullOrEmpty(filename) ? path : System.IO.Path.Combine(path, filename);
        }

        /// <summary>
        /// The path of filename in the documents folder of the app's external files (expense receipts).
        /// </summary>
        public string ExternalDocumentStoragePathToFile(string filename = null)
        {
            string path = Context.GetExternalFilesDir(Environment.DirectoryDocuments).AbsolutePath;
            return string.IsNullOrEmpty(filename) ? path : System.IO.Path.Combine(path, filename);
        }

        public bool Exists(string fullPath)
        {
            return System.IO.File.Exists(fullPath);
        }

        public byte[] ReadAllBytes(string fullPath)
        {
            return System.IO.File.ReadAllBytes(fullPath);
        }

        public string CopyFile(string fromPath, string toPath, bool overwrite)
        {
            System.IO.File.Copy(fromPath, toPath, overwrite);
            return toPath;
        }

        public void MoveFile(string fromPath, string toPath)
        {
            if (System.IO.File.Exists(toPath))
                System.IO.File.Delete(toPath);
            System.IO.File.Move(fromPath, toPath);
        }

        public string CombinePath(string folder, string filename)
        {
            return System.IO.Path.Combine(folder, filename);
        }

        public string GetDirectoryNameFromPath(string path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }

        public string GetFileNameFromPath(string path)
        {
            return System.IO.Path.GetFileName(path);
        }

        /// <summary>
        /// Creates a fully qualified path to where a file is located, 
        /// or is to be located, on an android device for internal files.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <returns>Fully qualified path to (where) a file is located, or is to be located.</returns>
        public string InternalStoragePathToFile(string filename = null)
        {
            // Application files are kept in the shared app data directory rather than the external
            // one, so they are not exposed through external storage.
            string path = Constants.AppDataDirectory;
            return string.IsNullOrEmpty(filename) ? path : System.IO.Path.Combine(path, filename);
        }

        /// <summary>
        /// Returns the base URL as a String which is where assets are copied per platform.
        /// </summary>
        /// <returns>The base URL as a String.</returns>
        public string GetBaseUrl()
        {
            // This scheme maps to the APK's assets folder, which WebView can load directly.
            return "file:///android_asset/";
        }

        /// <summary>
        /// Opens the specified PDF file in a 3rd party app.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>An error message, or null when the file was opened.</returns>
        public async Task<string> OpenPdfIn3RdPartyAppAsync(string fileName)
        {
            return await OpenIn3RdPartyAppAsync(fileName, "application/pdf");
        }

        /// <summary>
        /// Opens the specified file in a 3rd party app that can handle its content type.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="contentType">The system assigned file type/extension(s) for the file.</param>
        /// <returns>An error message, or null when the file was opened.</returns>
        public Task<string> OpenIn3RdPartyAppAsync(string fileName, string contentType)
        {
            // Failures are returned as an error string and never as a faulted task; null means the
            // viewer was started.
            var taskCompletionSource = new TaskCompletionSource<string>();

            // Only the external files directory is checked, so internally stored files cannot be
            // opened through this method.
            string file = ExternalStoragePathToFile(fileName);
            if (!System.IO.File.Exists(file))
            {
                Console.WriteLine("\nIn FileHelper_Android.OpenPdfIn3RdPartyAppAsync() - File {0}, does not seem to exist.\n", file);
                taskCompletionSource.TrySetResult("No file could be found. File name: " + fileName + " Content Type: " + contentType);
                return taskCompletionSource.Task;
            }
            try
            {
                var uri = Android.Net.Uri.FromFile(new Java.IO.File(file));
                Intent intent = new Intent(Intent.ActionView);
                if ((int)Build.VERSION.SdkInt >= 24 && uri.Scheme == "file")
                {
                    uri = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", new Java.IO.File(uri.Path));
                    // Read and write access is granted to every app that can handle the intent,
                    // since the chooser could pick any of them. The intent has no data or type yet
                    // at this point.
                    GrantUriPermissionsForIntent(intent, uri);
                }

                intent.SetDataAndType(uri, contentType);
                // SetFlags replaces all earlier flags. GrantReadUriPermission grants access to
                // whichever app is chosen, and NewTask is needed because the context may not be an
                // activity.
                intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewDocument | ActivityFlags.NewTask);
                // Leaving for the external viewer would otherwise trigger the PIN prompt when the
                // user returns.
                App.SkipPinCheck = true;
                Context.StartActivity(intent);
                taskCompletionSource.TrySetResult(null);
            }
            catch (ActivityNotFoundException ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("\nIn FileHelper_Android.OpenPdfIn3RdPartyAppAsync() - Android Missing 3rd Party PDF Viewer Exception:\n" + ex + "\n");
                taskCompletionSource.TrySetResult("It appears that you do not have an app that can open this type of file. Please download an app from the Play Store that is capable of opening these types of files.");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("\nIn FileHelper_Android.OpenPdfIn3RdPartyAppAsync() - Exception:\n{0}\n", ex);
                taskCompletionSource.TrySetResult(ex.GetInnerExceptionsForDebugOrQa("An exception occurred while trying to open a file. File name: " + fileName + " Content Type: " + contentType, "Try again and contact the IT Help Desk if the problem persists."));
            }

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Not implemented on Android; IFileHelper.OpenIn3RdPartyAppAsync() is used instead.
        /// </summary>
        /// <param name="filePath"></param>
        public Task OpenWith3RdPartyAppsAsync(string filePath)
        {
            Console.WriteLine("\nIn FileHelper_Android.OpenWith3RdPartyAppsAsync() - Android does not implement this method, use IFileHelper.OpenIn3RdPartyAppAsync().\n");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes the passed string and attempt to archive what is contained into an .html file. 
        /// NOTE: There a '=+=' character sequences used throughout this condense string output.
        /// </summary>
        /// <param name="inputValuesHtmlContent">The string containing the retrieved HTML content from the map's web view.</param>
        public void SaveWebPage(string inputValuesHtmlContent)
        {
            // In Commuter Info page, the input value array indexes correlate to the following:
            // [0] = FlightNumber, [1] = DepartureDate, [2] = DepartureStation, [3] = ArrivalStation

            // The commuter info that is downloaded contains roughly the following elements:
            //   [0] = Pre-target values - usually blank,
            //   [1] = Target values - "FlightNumberValue_DepartureDateValue_DepartureStationValue_ArrivalStationValue"
            //   [2] = Post-target values - usually blank but can contain a MessageResults.Error value,
            //   [3] = Actual HTML - needed for file archive


            if (string.IsNullOrEmpty(inputValuesHtmlContent))
            {
                MessagingCenter.Send(new[] {"ERROR", "Failed to archive the Commuter Info Page. The archive file data and/or values are empty."}, "WebViewAlert");
                Console.WriteLine("\nIn FileHelper_Android.SaveWebPage() - inputValuesHtmlContent is null/empty\n");
                return;
            }

            // This sentinel means the page itself reported an error, so nothing is archived and no
            // alert is raised.
            if (inputValuesHtmlContent == "DALVINOR.MAP.Error")
            {
                Console.WriteLine("\nIn FileHelper_Android.SaveWebPage() - QuickFltMobile.aspx page error detected\n");
                return;
            }

            // RemoveEmptyEntries drops the usually blank pre- and post-target parts. The count
            // must be exactly 4, so the expected payload carries non-empty values in all four
            // slots; if a slot is empty, archiving is rejected.
            var messageParts = inputValuesHtmlContent.Split(new[] { "=+=" }, StringSplitOptions.RemoveEmptyEntries);
            if (messageParts.Length != 4)
            {
                MessagingCenter.Send(new[] {"ERROR", "Failed to archive the Commuter Info Page. One or more of the archive file data or values are empty/missing."}, "WebViewAlert");
                Console.WriteLine("\nIn FileHelper_Android.SaveWebPage() - messageParts.Length does not equal 4\n");
                return;
            }

            // The target part must split into exactly four values. An underscore inside any value
            // changes the count and causes rejection, e.g. "123_2024-01-01_ABC_DEF" gives 4.
            var inputValueArray = messageParts[1].Split(new[] { "_" }, StringSplitOptions.None);
            if (inputValueArray.Length != 4)
            {
                MessagingCenter.Send(new[] {"ERROR", "Failed to archive the Commuter Info Page. Not enough input values were collected."}, "WebViewAlert");
                Console.WriteLine("\nIn FileHelper_Android.SaveWebPage() - inputValueArray.Length does not equal 4\n");
                return;
            }

            var downloadDate = DateTime.Now;
            // A 12-hour clock plus an AM/PM suffix keeps names unique to the second. Two saves
            // within the same second produce the same name, and the second file overwrites the
            // first.
            var fileName = string.Format("CommuterInfo_{0}.html", downloadDate.ToString("yyyy-MM-dd_hh-mm-ss-tt"));
            var fullPath = InternalStoragePathToFile(fileName);

            // The work runs without being awaited. Callers return right away and learn of failures
            // only through "WebViewAlert" messages.
            Task.Run(async () =>
            {
                var commuterInfoFile = new CommuterInfoFile
                {
                    Name = fileName,
                    FullPath = fullPath,
                    FlightNumber = inputValueArray[0] ?? string.Empty,
                    DepartureDate = inputValueArray[1] ?? string.Empty,
                    DepartureStation = inputValueArray[2] ?? string.Empty,
                    ArrivalStation = inputValueArray[3] ?? string.Empty,
                    DownloadDate = downloadDate
                };

                try
                {
                    // The DB record is inserted before the file is written, so a failed write has
                    // to undo the insert below. A failed insert stops before any file is created.
                    await App.CommuterInfoFileRepo.ExecuteSafeAsync(async () => await App.CommuterInfoFileRepo.InsertAsync(commuterInfoFile), "SaveWebPage");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    string errorMessage = "Failed to archive the Commuter Info Page. An unknown error occurred while attempting to save the new data to the DB.";
                    MessagingCenter.Send(new[] { "ERROR", errorMessage }, "WebViewAlert");
                    Console.WriteLine("\nIn FileHelper_Android.SaveWebPage() - Exception while attempting to create Commuter Info record in DB\n{0}\n", ex);
                    return;
                }

                bool hasDbInsertException = false;
                try
                {
                    // Writes to the internal path built above, not the external directory.
                    WriteAllText(fullPath, messageParts[3]);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    string errorMessage = "Failed to archive the Commuter Info Page. An unknown error occurred while attempting to create the new archived web page file.";
                    MessagingCenter.Send(new[] { "ERROR", errorMessage }, "WebViewAlert");
                    Console.WriteLine("\nIn FileHelper_Android.SaveWebPage() - Exception while attempting to write the Commuter Info HTML to a new file\nPath: {0}\nException: {1}\n", fullPath, ex);
                    hasDbInsertException = true;
                }

                if (hasDbInsertException)
                {
                    Console.WriteLine("\nIn FileHelper_Android.SaveWebPage() - Attempting to roll back previous DB insert after file creation exception\n");
                    try
                    {
                        // An unset Id means the insert did not return a key, so the record is
                        // looked up by its unique file name instead.
                        if(commuterInfoFile.Id > 0)
                        {
                            await App.CommuterInfoFileRepo.DeleteAsync(commuterInfoFile);
                        }
                        else
                        {
                            var recordToDelete = await App.CommuterInfoFileRepo.GetAsync(record => record.Name == commuterInfoFile.Name);

                            if (recordToDelete != null)
                            {
                                await App.CommuterInfoFileRepo.DeleteAsync(recordToDelete);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        Console.WriteLine("\nIn FileHelper_Android.SaveWebPage() - Exception while attempting to roll back recent Commuter Info DB insert\nCommuterInfoFile.Name: {0}\nException: {1}\n", commuterInfoFile.Name, ex);
                    }
                }
            });
        }

        /// <summary>
        /// Gets the full path in the app's file structure for the passed in file type and optional file name.
        /// </summary>
        /// <param name="fileType">The defined value for the enum identifying the path to where the file will end up in the app's file structure.</param>
        /// <param name="filename">The filename.</param>
        public string GetPathForFileType(FileType fileType, string filename = null)
        {
            switch (fileType)
            {
                // Return the directory of the file's Directory 'fileType' in the passed in enum value FileStorageLocation fileType parameter.
                case FileType.None:
                    // None has no directory of its own; DeleteFile handles None before calling
                    // this method.
                    throw new ArgumentOutOfRangeException(nameof(fileType), $"In {nameof(FileHelper_Android)}.{nameof(GetPathForFileType)}() - FileType.{nameof(FileType.None)} is not a valid value to pass into this method.");

                case FileType.CommuterInfoFile:
                case FileType.Application:
                    return InternalStoragePathToFile(filename);

                case FileType.SeniorityIntegration:
                case FileType.ContractFile:
                case FileType.Flightline:
                case FileType.Logbook:
                case FileType.Other:
                case FileType.DownloadedPdf:
                case FileType.Download:
                    // Every type other than Application shares the external files directory, so
                    // file names must not clash across these types.
                    return ExternalStoragePathToFile(filename);

                case FileType.Cache:
                    return ExternalStoragePathToFile(filename);

                case FileType.Temp:
                    return ExternalStoragePathToFile(filename);

                case FileType.Log:
                    return ExternalStoragePathToFile(filename);

                case FileType.Trash:
                    return ExternalStoragePathToFile(filename);

                default:
                    throw new ArgumentOutOfRangeException(nameof(fileType), $"In {nameof(FileHelper_Android)}.{nameof(GetPathForFileType)}() - The {nameof(FileType)} passed in does not match any condition in the switch statement.");
            }
        }

        ///<summary>
        /// Grants permissions for Intent using static flags to avoid repetitive typing in the main method.
        ///</summary>
        ///<param name="intent">The intent context on which we will grant the permission.</param>
        ///<param name="uri">The Uri to grant the permission for.</param>
        private void GrantUriPermissionsForIntent(Intent intent, Uri uri)
        {
            var resInfoList = Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            foreach (var resolveInfo in resInfoList)
            {
                Context.GrantUriPermission(resolveInfo.ActivityInfo.PackageName, uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
            }
        }
    }
}

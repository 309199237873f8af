using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Android.OS;

using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

using Xamarin.Essentials;
using Xamarin.Forms;
using Environment = Android.OS.Environment;

namespace DALVINOR.MAP.Droid.Helpers;

internal static class FileMoverHelper
{
    /// <summary>
    /// Denotes if this user has had their files moved from the Download folder, into the app's internal
    /// Documents folder.
    /// </summary>
    private const string FileMoverHelper_HaveFilesBeenMoved = nameof(FileMoverHelper_HaveFilesBeenMoved);

    /// <summary>
    /// Moves the app's files from the Download folder into the app's storage, once per user.
    /// </summary>
    public static async Task MoveFilesFromDownloadFolderToAppFolderIfNeededAsync()
    {
        try
        {
            // The flag is written only after every move finishes, so a denied permission or an
            // exception leaves it unset and the whole move runs again next time.
            if (App.SettingsInstance.GetValueOrDefault(FileMoverHelper_HaveFilesBeenMoved, false))
            {
                return;
            }

            // Names come from the stored records, so only files the app has records for are moved;
            // anything else in Download stays where it is.
            List<string> fileList = await BuildFileListToMoveAsync();

            if (!await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>())
            {
                return;
            }

            MoveFiles(fileList);

            App.SettingsInstance.AddOrUpdateValue(FileMoverHelper_HaveFilesBeenMoved, true);
        }
        catch (Exception ex)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }

    /// <summary>
    /// Builds a list of filenames of files that need to be moved.
    /// <para>Only returns filenames, so they will need to be appended to the files' things.</para>
    /// </summary>
    /// <returns>List of file names of files to move.</returns>
    private static async Task<List<string>> BuildFileListToMoveAsync()
    {
        List<string> fileList = new List<string>();

        List<Flightline> flightLineList = await App.FlightlineRepo.AllAsync();
        List<ContractFile> contractFileList = await App.ContractFileRepo.AllAsync();
        List<SeniorityIntFile> seniorityIntFileList = await App.SeniorityIntFileRepo.AllAsync();
        List<OtherFile> otherFileList = await App.OtherFileRepo.AllAsync();

        fileList.AddRange(flightLineList.Select(fl => fl.FileName));
        fileList.AddRange(contractFileList.Select(cf => cf.FileName));
        fileList.AddRange(seniorityIntFileList.Select(sif => sif.FileName));
        fileList.AddRange(otherFileList.Select(of => of.FileName));
        // The logbook name is always added, whether or not that file exists.
        fileList.Add("logbook.pdf");

        return fileList;
    }

    /// <summary>
    /// Take the specified files and move them to the internal app storage.
    ///  <para>If something is wrong with moving files, they will be tracked in AppCenter as errors.</para>
    /// </summary>
    /// <param name="fileList">List of files to move (just the filenames).</param>
    private static void MoveFiles(List<string> fileList)
    {
        IFileHelper fileHelper = DependencyService.Get<IFileHelper>();

        foreach (string filename in fileList)
        {
            string downloadFolderFilePath = AppendDownloadPathToFilename(filename);

            // Names whose file is absent from Download are skipped without error.
            if (fileHelper.Exists(downloadFolderFilePath))
            {
                string internalFilePath = fileHelper.ExternalStoragePathToFile(filename);
                // An existing internal copy wins: the Download copy is deleted instead of
                // overwriting it.
                if (!File.Exists(internalFilePath))
                {
                    // A failing move throws out of the loop, so the remaining files wait for the
                    // next run.
                    File.Move(downloadFolderFilePath, internalFilePath);
                }
                else
                {
                    File.Delete(downloadFolderFilePath);
                }
            }
        }
    }

    /// <summary>
    /// Appends the public Download folder path to the filename. This is used as the
    ///  OLD file path that the file will need to be moved from.
    /// </summary>
    private static string AppendDownloadPathToFilename(string? filename = null)
    {
        string documentsFolderPath = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads)!.Path;

        // A null or empty name yields the Download folder itself.
        if (string.IsNullOrEmpty(filename))
        {
            return documentsFolderPath;
        }
        else
        {
            return System.IO.Path.Combine(documentsFolderPath, filename);
        }
    }
}

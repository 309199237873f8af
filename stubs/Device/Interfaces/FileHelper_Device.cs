// Stand-in for FileHelper_Android (003): files in the device folder. "external" stands for the app's
// external files folder (downloads), "external/Documents" for its documents folder (receipts), and
// "files" for internal storage (Constants.AppDataDirectory). A rooted name is taken as it is.
// The phone has no other apps, so opening a file in one is written down in PlatformServices.OpenedUris.
using System;
using System.IO;
using System.Threading.Tasks;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

namespace DALVINOR.MAP.StandInDevice
{
    public class FileHelper_Device : IFileHelper
    {
        public void SetSkipBackupAttribute(string filename, bool skipBackup)
        {
            // The device keeps no backups.
        }

        public void Exists(string filename, Action<bool> completed)
        {
            completed?.Invoke(File.Exists(ExternalStoragePathToFile(filename)));
        }

        public bool Exists(string filename, bool isFullPath)
        {
            return File.Exists(isFullPath ? filename : ExternalStoragePathToFile(filename));
        }

        public bool Exists(string fullPath) => File.Exists(fullPath);

        public void Search(string searchPattern, Action<string[]> completed)
        {
            completed?.Invoke(Directory.GetFiles(ExternalStoragePathToFile(), searchPattern));
        }

        public void WriteAllText(string filename, string text, Action completed)
        {
            File.WriteAllText(ExternalStoragePathToFile(filename), text);
            completed?.Invoke();
        }

        public void ReadAllText(string filename, Action<string> completed)
        {
            completed?.Invoke(File.ReadAllText(ExternalStoragePathToFile(filename)));
        }

        public string ReadAllText(string filename, bool isFullPath)
        {
            return File.ReadAllText(isFullPath ? filename : ExternalStoragePathToFile(filename));
        }

        public byte[] ReadAllBytes(string fullPath) => File.ReadAllBytes(fullPath);

        public void WriteAllBytes(string filename, byte[] bytes, Action<string> completed)
        {
            var fullPath = ExternalStoragePathToFile(filename);
            File.WriteAllBytes(fullPath, bytes);
            completed?.Invoke(fullPath);
        }

        public void DeleteFile(string filename, Action completed = null, FileType fileType = FileType.None)
        {
            File.Delete(fileType == FileType.None ? ExternalStoragePathToFile(filename) : GetPathForFileType(fileType, filename));
            completed?.Invoke();
        }

        public string CopyFile(string fromPath, string toPath, bool overwrite)
        {
            File.Copy(fromPath, toPath, overwrite);
            return toPath;
        }

        public void MoveFile(string fromPath, string toPath) => File.Move(fromPath, toPath, true);

        public string CombinePath(string folder, string filename) => Path.Combine(folder, filename);

        public string GetDirectoryNameFromPath(string path) => Path.GetDirectoryName(path);

        public string GetFileNameFromPath(string path) => Path.GetFileName(path);

        public string ExternalStoragePathToFile(string filename = null) => InFolder(DeviceFolder.Sub("external"), filename);

        public string ExternalDocumentStoragePathToFile(string filename = null) => InFolder(DeviceFolder.Sub("external", "Documents"), filename);

        public string InternalStoragePathToFile(string filename = null) => InFolder(Constants.AppDataDirectory, filename);

        /// <summary>Commuter archives are kept internally; every download goes to external storage.</summary>
        public string GetPathForFileType(FileType fileType, string filename = null)
        {
            switch (fileType)
            {
                case FileType.None:
                    throw new ArgumentOutOfRangeException(nameof(fileType), $"FileType.{nameof(FileType.None)} is not a valid value to pass into this method.");
                case FileType.CommuterInfoFile:
                    return InternalStoragePathToFile(filename);
                default:
                    return ExternalStoragePathToFile(filename);
            }
        }

        public string GetBaseUrl() => new Uri(DeviceFolder.Sub("assets") + Path.DirectorySeparatorChar).AbsoluteUri;

        public Task<string> OpenPdfIn3RdPartyAppAsync(string fileName) => OpenIn3RdPartyAppAsync(fileName, "application/pdf");

        public Task<string> OpenIn3RdPartyAppAsync(string fileName, string contentType)
        {
            var file = ExternalStoragePathToFile(fileName);
            if (!File.Exists(file))
                return Task.FromResult("No file could be found. File name: " + fileName + " Content Type: " + contentType);

            // Leaving for the viewer would otherwise ask for the PIN on coming back.
            App.SkipPinCheck = true;
            lock (PlatformServices.OpenedUris)
                PlatformServices.OpenedUris.Add(new Uri(file).AbsoluteUri + " (" + contentType + ")");
            return Task.FromResult<string>(null);
        }

        public Task OpenWith3RdPartyAppsAsync(string filePath)
        {
            Console.Error.WriteLine("FileHelper_Device.OpenWith3RdPartyAppsAsync: not on Android, use OpenIn3RdPartyAppAsync.");
            return Task.CompletedTask;
        }

        static string InFolder(string folder, string filename) => string.IsNullOrEmpty(filename) ? folder : Path.Combine(folder, filename);
    }
}

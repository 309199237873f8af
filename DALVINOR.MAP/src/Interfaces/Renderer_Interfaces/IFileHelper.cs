/*
 * Declares the platform file operations that shared code calls: reading, writing, searching,
 * copying, moving and deleting files, building storage paths, and opening files in other apps.
 * Some operations report through a completion callback rather than a return value, so their
 * results arrive only when that callback runs.
 */
using System;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Interfaces.Renderer_Interfaces
{
    public interface IFileHelper
    {
        void SetSkipBackupAttribute(string filename, bool skipBackup);

        Task<string> OpenIn3RdPartyAppAsync(string fileName, string contentType);

        string GetBaseUrl();

        Task<string> OpenPdfIn3RdPartyAppAsync(string fileName);

        Task OpenWith3RdPartyAppsAsync(string filePath);

        void Search(string searchPattern, Action<string[]> completed);

        /// <summary>
        /// This ReadAllText takes isFullPath and returns the text directly, while the overload
        /// below passes the text to a completion callback instead.
        /// </summary>
        string ReadAllText(string filename, bool isFullPath);

        void WriteAllText(string filename, string text, Action completed);

        void ReadAllText(string filename, Action<string> completed);

        void WriteAllBytes(string filename, byte[] bytes, Action<string> completed);

        void DeleteFile(string filename, Action completed = null, FileType fileType = FileType.None);

        /// <summary>
        /// Exists comes in three shapes: this callback form, one that takes isFullPath and returns
        /// the answer directly, and one that takes only a full path.
        /// </summary>
        void Exists(string filename, Action<bool> completed);

        bool Exists(string filename, bool isFullPath);

        string ExternalStoragePathToFile(string filename = null);

        string InternalStoragePathToFile(string filename = null);

        string GetPathForFileType(FileType fileType, string filename = null);

        bool Exists(string fullPath);

        byte[] ReadAllBytes(string fullPath);

        /// <summary>
        /// The path of filename in the documents folder of external storage (expense receipts).
        /// </summary>
        string ExternalDocumentStoragePathToFile(string filename = null);

        /// <summary>
        /// Returns the path of the copy.
        /// </summary>
        string CopyFile(string fromPath, string toPath, bool overwrite);

        void MoveFile(string fromPath, string toPath);

        string CombinePath(string folder, string filename);

        string GetDirectoryNameFromPath(string path);

        string GetFileNameFromPath(string path);
    }
}

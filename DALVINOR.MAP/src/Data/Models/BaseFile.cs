using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using SQLite;

namespace DALVINOR.MAP.Data.Models
{
    /// <summary>
    /// A downloaded document stored in SQLite; each subclass has its own table and file type.
    /// </summary>
    public abstract class BaseFile
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }

        public string FileName { get; set; }

        public string DownloadDate { get; set; }

        public string ContentType { get; set; }

        public abstract FileType BaseFileType { get; }
    }
}

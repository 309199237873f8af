/*
 * A file entry typed as FileType.Flightline, adding Season, Year and SeasonYear strings that are
 * set independently.
 */
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

namespace DALVINOR.MAP.Data.Models
{
    public class Flightline : BaseFile
    {
        public string Season { get; set; }

        public string Year { get; set; }

        public string SeasonYear { get; set; }

        public override FileType BaseFileType { get { return FileType.Flightline; } }
    }
}

/*
 * A BaseFile whose BaseFileType is always FileType.Other.
 */
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

namespace DALVINOR.MAP.Data.Models
{
    public class OtherFile : BaseFile
    {
        public override FileType BaseFileType => FileType.Other;
    }
}

/*
 * A BaseFile whose BaseFileType is always FileType.SeniorityIntegration.
 */
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

namespace DALVINOR.MAP.Data.Models
{
    public class SeniorityIntFile : BaseFile
    {
        public override FileType BaseFileType  =>  FileType.SeniorityIntegration;
    }
}

/*
 * Marks a file as a contract by overriding BaseFileType to return FileType.ContractFile.
 */
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

namespace DALVINOR.MAP.Data.Models
{
    public class ContractFile : BaseFile
    {
        public override FileType BaseFileType { get { return FileType.ContractFile; } }

        public ContractFile() { }
    }
}

/*
 * Categories of file the app handles, from contract and logbook files to downloads, cache, temp,
 * log and trash.
 */
namespace DALVINOR.MAP.Interfaces.Renderer_Interfaces
{
    public enum FileType
    {
        SeniorityIntegration,
        CommuterInfoFile,
        ContractFile,
        Flightline,
        Logbook,
        None,
        Other,
        Application,
        Download,
        DownloadedPdf,
        Cache,
        Temp,
        Log,
        Trash
    }
}

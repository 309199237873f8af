namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// </summary>
    public class RequiredAppUpdateVersion : Interfaces.IIdentifier
    {
        /// <summary>
        /// The Id of the required app update version
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Version and platform are plain strings, so any compare is done by the caller.
        /// </summary>
        public string AppVersion { get; set; }

        public string AppPlatform { get; set; }
    }
}

namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// Enum to indicate what location type a DEA (PerDiem) belongs to.
    /// </summary>
    public enum DeaLocationType
    {
        /// <summary>
        /// Explicit values keep stored numbers stable if members are reordered.
        /// </summary>
        Local = 0,
        Away = 1,
        None = 2,
        Unselected = 3,
        Afterpm = 4
    }
}

namespace DALVINOR.MAP.Logging
{
    /// <summary>
    /// Specialized version of Generator for generating log message strings.
    /// </summary>
    public delegate string LogMessageGenerator();
}

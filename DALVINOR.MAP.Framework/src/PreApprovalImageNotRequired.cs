namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// </summary>
    public class PreApprovalImageNotRequired
    {
        /// <summary>
        /// Name of Role
        /// </summary>
        public string RoleName { get; set; }
    }
}

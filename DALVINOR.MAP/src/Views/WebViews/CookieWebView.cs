namespace DALVINOR.MAP.Views.WebViews
{
    /// <summary>
    /// Web view for the member sites; its renderer keeps the session cookies and signs in.
    /// </summary>
    public class CookieWebView : BaseWebView
    {
        /// <summary>
        /// Type name of the hosting page, used to file downloaded documents.
        /// </summary>
        public string ParentPageName { get; set; }
    }
}

namespace DALVINOR.MAP.Views.WebViews
{
    /// <summary>
    /// Shows an archived page from its HTML.
    /// </summary>
    public class WebArchiveWebView : BaseWebView
    {
    }
}

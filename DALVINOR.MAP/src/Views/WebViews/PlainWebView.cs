namespace DALVINOR.MAP.Views.WebViews
{
    /// <summary>
    /// Web view with no cookie handling or sign-in.
    /// </summary>
    public class PlainWebView : BaseWebView
    {
    }
}

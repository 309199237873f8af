namespace DALVINOR.MAP.Views.WebViews
{
    /// <summary>
    /// Web view for the Commuter Info site; its pages are archived only with storage permission.
    /// </summary>
    public class CommuterWebView : CookieWebView
    {
        public bool StoragePermissionGranted { get; set; }
    }
}

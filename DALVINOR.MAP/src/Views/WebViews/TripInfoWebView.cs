namespace DALVINOR.MAP.Views.WebViews
{
    /// <summary>
    /// Shows one trip info panel from its HTML.
    /// </summary>
    public class TripInfoWebView : BaseWebView
    {
    }
}

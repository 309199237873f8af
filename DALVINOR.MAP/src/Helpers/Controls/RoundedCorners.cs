/*
 * Enum choosing whether a control rounds its left, right, all or no corners.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls
{
    public enum RoundedCorners
    {
        Left,
        Right,
        All,
        None
    }
}

/*
 * Shapes a custom control can draw: box, circle or circle indicator.
 */
namespace DALVINOR.MAP.Helpers.Controls
{
    public enum ShapeType
    {
        Box,
        Circle,
        CircleIndicator
    }
}

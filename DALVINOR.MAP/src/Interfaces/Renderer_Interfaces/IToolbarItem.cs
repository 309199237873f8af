/*
 * Declares setting a badge value and its colors on a page's toolbar item.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Interfaces.Renderer_Interfaces
{
    public interface IToolbarItem
    {
        void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor);
    }
}

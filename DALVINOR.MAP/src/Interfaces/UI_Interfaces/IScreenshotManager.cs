/*
 * Declares capturing a screenshot asynchronously as a byte array.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALVINOR.MAP.Interfaces.UI_Interfaces
{
    public interface IScreenshotManager
    {
        Task<byte[]> CaptureAsync();
    }
}

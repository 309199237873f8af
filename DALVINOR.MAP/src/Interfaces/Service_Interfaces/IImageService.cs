/*
 * Declares saving image bytes under a file name and reading them back as an ImageSource.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    public interface IImageService
    {
        ImageSource GetFromDisk(string imageFileName);
        void SaveToDisk(string imageFileName, byte[] imageAsBase64String);
    }
}

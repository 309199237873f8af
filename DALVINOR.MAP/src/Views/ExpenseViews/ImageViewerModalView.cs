/*
 * Shows an image file in a modal by reading its bytes, base64-encoding them and embedding them as
 * a JPEG data URI in an HTML page, which a web view displays under a caption label. The modal and
 * the web view both use 80% of the given size on phones and 50% otherwise.
 */
using System;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Xamarin.Forms;

namespace DALVINOR.MAP.Views.ExpenseViews
{
    public class ImageViewerModalView : ExpenseGeneralModalView
    {
        /// <summary>
        /// Gets the file helper from Xamarin's DependencyService and passes it to the overload
        /// below.
        /// </summary>
        public ImageViewerModalView(string imageLabel, string imagePath, double width, double height) : this(imageLabel, imagePath, width, height, DependencyService.Get<IFileHelper>())
        {
        }

        /// <summary>
        /// For example, a width of 1000 gives a modal 800 wide on a phone and 500 wide on other
        /// devices.
        /// </summary>
        public ImageViewerModalView(string imageLabel, string imagePath, double width, double height, IFileHelper fileHelper) : base(
            App.IsPhone ? width * 0.8 : width * 0.5, App.IsPhone ? height * 0.8 : height * 0.5, null)
        {
            // The whole file is read and encoded before any layout is built; base64 text is about
            // a third larger than the bytes.
            var encodedImage = Convert.ToBase64String(fileHelper.ReadAllBytes(imagePath));

            // Scrolling of the modal is turned off, while the page's viewport allows user scaling
            // between 0.25 and 3.0.
            CanScroll = false;

            ModalContent = new StackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text = imageLabel
                    },
                    new ExtendedWebView()
                    {
                        BackgroundColor = Color.Transparent,
                        WidthRequest = App.IsPhone ? width * 0.8 : width * 0.5,
                        HeightRequest = App.IsPhone ? height * 0.8 : height * 0.5,
                        Source = new HtmlWebViewSource()
                        {
                            Html = "<!DOCTYPE html><html lang='en-us'><head><meta charset='UTF-8'><meta id='viewport' name='viewport' content='width=device-width, initial-scale=1.0, minimum-scale=0.25, maximum-scale=3.0, user-scalable=yes'><meta name='apple-mobile-web-app-capable' content='yes'><style rel='stylesheet'>body{{background-color:#F7F7F7;}}</style></head><body><img src=\"data:image/jpeg;charset=utf-8;base64, " + encodedImage + "\" style=\"width:100%\" /></body></html>"
                        }
                    }
                }
            };
        }
    }
}

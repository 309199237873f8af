using System.ComponentModel;
using Android.Content;
using DALVINOR.MAP.Droid.Implementations.Controls;
using DALVINOR.MAP.Droid.Renderer;
using DALVINOR.MAP.Helpers.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ImageWithTouch), typeof(ImageWithTouchRenderer))]
namespace DALVINOR.MAP.Droid.Renderer
{
    /// <summary>
    /// Draws what the user's finger draws on an <see cref="ImageWithTouch"/>, in its line colour and
    /// pen width, and gives the element the actions that clear the drawing and save it as PNG bytes.
    /// </summary>
    public class ImageWithTouchRenderer : ViewRenderer<ImageWithTouch, DrawView>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">The context</param>
        public ImageWithTouchRenderer(Context context) : base(context)
        {}

        protected override void OnElementChanged(ElementChangedEventArgs<ImageWithTouch> e)
        {
            base.OnElementChanged(e);

            if (Control == null && e.NewElement != null)
            {
                SetNativeControl(new DrawView(Context));
            }

            if (e.OldElement != null)
            {
                e.OldElement.SaveViewAction = null;
                e.OldElement.ClearViewAction = null;
            }

            if (e.NewElement != null)
            {
                UpdatePen();
                e.NewElement.SaveViewAction = Control.GetImageBytes;
                e.NewElement.ClearViewAction = Control.Clear;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == ImageWithTouch.CurrentLineColorProperty.PropertyName || e.PropertyName == ImageWithTouch.CurrentPenWidthProperty.PropertyName)
            {
                UpdatePen();
            }
        }

        /// <summary>
        /// Strokes drawn from now on take the element's colour and width; the width is in dp.
        /// </summary>
        private void UpdatePen()
        {
            Control.CurrentLineColor = Element.CurrentLineColor.ToAndroid();
            Control.PenWidth = (float)Element.CurrentPenWidth * Resources.DisplayMetrics.Density;
        }
    }
}

using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls
{
    /// <summary>
    /// A box, circle or circle indicator in the view's Color, drawn by the platform's ShapeRenderer.
    /// </summary>
    public class ShapeView : BoxView
    {
        public static readonly BindableProperty ShapeTypeProperty =
            BindableProperty.Create(nameof(ShapeType), typeof(ShapeType), typeof(ShapeView), ShapeType.Box);

        public ShapeType ShapeType
        {
            get => (ShapeType)GetValue(ShapeTypeProperty);
            set => SetValue(ShapeTypeProperty, value);
        }
    }
}

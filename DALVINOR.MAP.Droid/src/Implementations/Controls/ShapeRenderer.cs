using System.ComponentModel;

using Android.Content;

using DALVINOR.MAP.Helpers.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DALVINOR.MAP.Droid.Implementations.Controls;

public class ShapeRenderer : ViewRenderer<ShapeView, Shape>
{
    public ShapeRenderer(Context context)
        : base(context)
    {
        ;
    }

    protected override void OnElementChanged(ElementChangedEventArgs<ShapeView> e)
    {
        base.OnElementChanged(e);

        // Build the native Shape only on first attach; a non-null OldElement means the element is
        // being swapped and the control already exists, so it is given the new element to draw.
        if (e.OldElement is not null
            || Element is null)
        {
            if (Control is not null && Element is not null)
            {
                Control.ShapeView = Element;
                Control.Invalidate();
            }
            return;
        }

        SetNativeControl(new Shape(Resources!.DisplayMetrics!.Density, Context!)
        {
            ShapeView = Element
        });
    }

    protected override void OnElementPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        base.OnElementPropertyChanged(sender, e);

        // A colour change only needs a redraw of the existing control.
        if (e.PropertyName == BoxView.ColorProperty.PropertyName)
            Control!.Invalidate();
    }
}

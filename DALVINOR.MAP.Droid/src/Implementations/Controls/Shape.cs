using Android.Content;
using Android.Graphics;

using DALVINOR.MAP.Helpers.Controls;

using Xamarin.Forms.Platform.Android;

namespace DALVINOR.MAP.Droid.Implementations.Controls;

/// <summary>
/// The native view of a <see cref="ShapeView"/>: a box with the view's corner radius, or a circle,
/// filled with the view's colour.
/// </summary>
public class Shape : Android.Views.View
{
    private readonly float _density;

    public Shape(float density, Context context)
        : base(context)
    {
        _density = density;
    }

    public ShapeView ShapeView { get; set; }

    protected override void OnDraw(Canvas canvas)
    {
        var paint = new Paint { Color = ShapeView.Color.ToAndroid(), AntiAlias = true };

        if (ShapeView.ShapeType == ShapeType.Box)
            canvas.DrawRect(new RectF(0, 0, Width, Height), paint);
        else
            canvas.DrawCircle(Width / 2f, Height / 2f, System.Math.Min(Width, Height) / 2f, paint);
    }
}

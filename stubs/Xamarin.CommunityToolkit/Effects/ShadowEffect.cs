// Stand-in for Xamarin.CommunityToolkit.Effects.ShadowEffect: the attached shadow settings of a view
// (the stand-in device draws no shadows; it keeps the values).
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.CreateAttached("Radius", typeof(double), typeof(ShadowEffect), -1.0);

        public static readonly BindableProperty OffsetXProperty =
            BindableProperty.CreateAttached("OffsetX", typeof(double), typeof(ShadowEffect), 0.0);

        public static readonly BindableProperty OffsetYProperty =
            BindableProperty.CreateAttached("OffsetY", typeof(double), typeof(ShadowEffect), 0.0);

        public static Color GetColor(BindableObject bindable) => (Color)bindable.GetValue(ColorProperty);

        public static void SetColor(BindableObject bindable, Color value) => bindable.SetValue(ColorProperty, value);

        public static double GetRadius(BindableObject bindable) => (double)bindable.GetValue(RadiusProperty);

        public static void SetRadius(BindableObject bindable, double value) => bindable.SetValue(RadiusProperty, value);

        public static double GetOffsetX(BindableObject bindable) => (double)bindable.GetValue(OffsetXProperty);

        public static void SetOffsetX(BindableObject bindable, double value) => bindable.SetValue(OffsetXProperty, value);

        public static double GetOffsetY(BindableObject bindable) => (double)bindable.GetValue(OffsetYProperty);

        public static void SetOffsetY(BindableObject bindable, double value) => bindable.SetValue(OffsetYProperty, value);
    }
}

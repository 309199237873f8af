// Stand-in for Xamarin.CommunityToolkit.Effects.IconTintColorEffect: the attached TintColor of an image or
// image button's icon (the stand-in device has no pixels to tint; it keeps the value).
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class IconTintColorEffect
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(IconTintColorEffect), Color.Default);

        public static Color GetTintColor(BindableObject bindable) => (Color)bindable.GetValue(TintColorProperty);

        public static void SetTintColor(BindableObject bindable, Color value) => bindable.SetValue(TintColorProperty, value);
    }
}

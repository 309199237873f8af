// Stand-in for Xamarin.CommunityToolkit.Effects.TouchEffect: the attached properties that make any view
// tappable. A platform (here the stand-in device) runs Command on a tap and LongPressCommand on a long press,
// each with its parameter.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty PressedAnimationDurationProperty =
            BindableProperty.CreateAttached("PressedAnimationDuration", typeof(int), typeof(TouchEffect), 0);

        public static readonly BindableProperty PressedOpacityProperty =
            BindableProperty.CreateAttached("PressedOpacity", typeof(double), typeof(TouchEffect), 1.0);

        public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable.GetValue(CommandProperty);

        public static void SetCommand(BindableObject bindable, ICommand value) => bindable.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject bindable) => bindable.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject bindable, object value) => bindable.SetValue(CommandParameterProperty, value);

        public static ICommand GetLongPressCommand(BindableObject bindable) => (ICommand)bindable.GetValue(LongPressCommandProperty);

        public static void SetLongPressCommand(BindableObject bindable, ICommand value) => bindable.SetValue(LongPressCommandProperty, value);

        public static object GetLongPressCommandParameter(BindableObject bindable) => bindable.GetValue(LongPressCommandParameterProperty);

        public static void SetLongPressCommandParameter(BindableObject bindable, object value) => bindable.SetValue(LongPressCommandParameterProperty, value);

        public static int GetPressedAnimationDuration(BindableObject bindable) => (int)bindable.GetValue(PressedAnimationDurationProperty);

        public static void SetPressedAnimationDuration(BindableObject bindable, int value) => bindable.SetValue(PressedAnimationDurationProperty, value);

        public static double GetPressedOpacity(BindableObject bindable) => (double)bindable.GetValue(PressedOpacityProperty);

        public static void SetPressedOpacity(BindableObject bindable, double value) => bindable.SetValue(PressedOpacityProperty, value);
    }
}

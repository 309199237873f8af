/*
 * A Frame that starts transparent, shadowless and unpadded, and adds a corner-rounding choice and
 * a bindable inner background colour; this class only stores those two values and draws nothing
 * itself.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	public class AdvancedFrame : Frame
    {
        public RoundedCorners Corners { get; set; }

		public static readonly BindableProperty InnerBackgroundProperty = BindableProperty.Create("InnerBackground", typeof(Color), typeof(AdvancedFrame), default(Color), BindingMode.TwoWay);

		public Color InnerBackground
		{
			get { return (Color)GetValue(InnerBackgroundProperty); }
			set { SetValue(InnerBackgroundProperty, value); }
		}

        public AdvancedFrame() : base()
        {
            BackgroundColor = Color.Transparent;
            HasShadow = false;
            Corners = RoundedCorners.None;
            Padding = new Thickness(0, 0, 0, 0);
        }
    }
}

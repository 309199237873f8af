/*
 * A TimePicker that adds two two-way bindable flags, one for 24-hour display and one for an empty
 * value, plus a plain UTC flag; nothing here acts on any of them.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	public class ExtendedTimePicker : TimePicker
	{
        public static readonly BindableProperty MilitaryTimeProperty = BindableProperty.Create("MilitaryTime", typeof(bool), typeof(ExtendedTimePicker), default(bool), BindingMode.TwoWay);
        public bool MilitaryTime
        {
            get { return (bool)GetValue(MilitaryTimeProperty); }
            set { SetValue(MilitaryTimeProperty, value); }
        }

        public static readonly BindableProperty IsNullProperty = BindableProperty.Create("IsNull", typeof(bool), typeof(ExtendedTimePicker), default(bool), BindingMode.TwoWay);
        public bool IsNull
        {
            get { return (bool)GetValue(IsNullProperty); }
            set { SetValue(IsNullProperty, value); }
        }

        /// <summary>
        /// This is a plain property, not bindable, so XAML bindings cannot target it.
        /// </summary>
        public bool IsUtc { get; set; }
	}
}

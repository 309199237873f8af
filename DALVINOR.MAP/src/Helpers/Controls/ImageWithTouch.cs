/*
 * An Image that carries drawing settings, a two-way bindable line colour and pen width, plus two
 * delegate fields for clearing the view and saving it as bytes.
 */
using System;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	public class ImageWithTouch : Image {

        public static readonly BindableProperty CurrentLineColorProperty = BindableProperty.Create(nameof(CurrentLineColor), typeof(Color), typeof(ImageWithTouch), Color.Default, BindingMode.TwoWay);
        public Color CurrentLineColor {
            get { return (Color)GetValue(CurrentLineColorProperty); }
            set { SetValue(CurrentLineColorProperty, value); }
        }


        /// <summary>
        /// Pen width is 2.2 until it is set.
        /// </summary>
        public static readonly BindableProperty CurrentPenWidthProperty = BindableProperty.Create(nameof(CurrentPenWidth), typeof(double), typeof(ImageWithTouch), 2.2, BindingMode.TwoWay);
        public double CurrentPenWidth {
            get { return (double)GetValue(CurrentPenWidthProperty); }
            set { SetValue(CurrentPenWidthProperty, value); }
        }

        /// <summary>
        /// These public delegate fields stay null until something assigns them, so check for null
        /// before invoking them.
        /// </summary>
        public Action ClearViewAction;

        public Func<byte[]> SaveViewAction;
    }
}

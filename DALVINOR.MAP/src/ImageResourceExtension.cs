/*
 * XAML markup extension that loads an image embedded in this assembly, named by Source, or yields
 * null when Source is unset.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP
{
	[ContentProperty ("Source")]
	public class ImageResourceExtension : IMarkupExtension
	{
		public string Source { get; set; }

		public object ProvideValue (IServiceProvider serviceProvider)
		{
			if (Source == null) {
				return null;
			}

			return ImageSource.FromResource (Source, typeof (ImageResourceExtension).GetTypeInfo ().Assembly);
		}
	}
}

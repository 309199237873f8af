/*
 * A Switch subclass that adds no behaviour; its constructor only calls the base one.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	public class ExtendedSwitch : Switch
	{
		public ExtendedSwitch() : base()
		{
		}
	}
}

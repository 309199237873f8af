using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	/// <summary>
	/// Adds no members to Label; only its type differs.
	/// </summary>
	public class ExtendedLabel : Label { }
}

using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	/// <summary>
	/// Adds no members to EntryCell; only its type differs.
	/// </summary>
	public class ExtendedEntryCell : EntryCell { }
}

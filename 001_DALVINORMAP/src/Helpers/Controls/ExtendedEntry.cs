using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	/// <summary>
	/// Return moves the focus to NextEntry, when one is set.
	/// </summary>
	public class ExtendedEntry : Entry {
		public Entry NextEntry { get; set; }

		/// <summary>
		/// What the keyboard's action key stands for on this entry.
		/// </summary>
		public ExtendedEntryAction ExtendedEntryAction { get; set; }

		public ExtendedEntry() {
			Completed += (sender, e) => NextEntry?.Focus();
		}
	}

	public enum ExtendedEntryAction {
		None,
		AccountSettingsLookup
	}
}

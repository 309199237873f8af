using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	/// <summary>
	/// Return moves the focus to NextEntry, when one is set.
	/// </summary>
	public class ExtendedEntry : Entry {
		public Entry NextEntry { get; set; }

		public ExtendedEntry() {
			Completed += (sender, e) => NextEntry?.Focus();
		}
	}

}

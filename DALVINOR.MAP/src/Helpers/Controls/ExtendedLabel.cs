using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	/// <summary>
	/// IsUnderline and IsStrikeThrough switch the matching text decoration on or off.
	/// </summary>
	public class ExtendedLabel : Label {
		public bool IsUnderline {
			get { return TextDecorations.HasFlag(TextDecorations.Underline); }
			set { SetDecoration(TextDecorations.Underline, value); }
		}

		public bool IsStrikeThrough {
			get { return TextDecorations.HasFlag(TextDecorations.Strikethrough); }
			set { SetDecoration(TextDecorations.Strikethrough, value); }
		}

		/// <summary>
		/// Set by EmergencyContactPage.xaml; a label shows no placeholder, so nothing reads it.
		/// </summary>
		public string Placeholder { get; set; }

		private void SetDecoration(TextDecorations decoration, bool isOn) {
			TextDecorations = isOn ? TextDecorations | decoration : TextDecorations & ~decoration;
		}
	}
}

/*
 * Data holder for one segment's title and an optional automation id, which stays null when the
 * constructor omits it.
 */
namespace DALVINOR.MAP.Helpers.Controls {
	public class SegmentedButton {
		public string AutomationId { get; set; }

		public string Title { get; set; }

		public SegmentedButton(string title, string automationId = null) {
			Title = title;
			AutomationId = automationId;
		}
	}
}

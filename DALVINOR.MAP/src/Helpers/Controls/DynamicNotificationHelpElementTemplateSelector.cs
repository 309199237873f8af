using DALVINOR.MAP.Data.Models.Inbox;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	/// <summary>
	/// Picks the help page's template by the element's type; an unknown type shows as a
	/// paragraph.
	/// </summary>
	public class DynamicNotificationHelpElementTemplateSelector : DataTemplateSelector {
		public DataTemplate AnswerTemplate { get; set; }
		public DataTemplate BulletListTemplate { get; set; }
		public DataTemplate ButtonTemplate { get; set; }
		public DataTemplate HSeparatorTemplate { get; set; }
		public DataTemplate HyperlinkTemplate { get; set; }
		public DataTemplate ParagraphTemplate { get; set; }
		public DataTemplate QuestionTemplate { get; set; }

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {
			var type = ((ElementsBase)item).type;
			if(type == Constants.NotificationHelpElements.answer) return AnswerTemplate;
			if(type == Constants.NotificationHelpElements.bulletList) return BulletListTemplate;
			if(type == Constants.NotificationHelpElements.button) return ButtonTemplate;
			if(type == Constants.NotificationHelpElements.hSeparator) return HSeparatorTemplate;
			if(type == Constants.NotificationHelpElements.hyperlink) return HyperlinkTemplate;
			if(type == Constants.NotificationHelpElements.question) return QuestionTemplate;
			return ParagraphTemplate;
		}
	}

	/// <summary>
	/// The same choice, for elements nested in an answer.
	/// </summary>
	public class DynamicNotificationHelpNestedElementTemplateSelector : DynamicNotificationHelpElementTemplateSelector { }
}

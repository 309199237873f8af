using Xamarin.Forms;
using Element = DALVINOR.MAP.Data.Models.Inbox.Element;

namespace DALVINOR.MAP.Helpers.Controls {
	/// <summary>
	/// Picks the message detail page's template by the element's type; an unknown type shows as a
	/// paragraph.
	/// </summary>
	public class DynamicElementTemplateSelector : DataTemplateSelector {
		public DataTemplate LabelTemplate { get; set; }
		public DataTemplate ParagraphTemplate { get; set; }
		public DataTemplate PhoneDialerTemplate { get; set; }
		public DataTemplate EmailTemplate { get; set; }
		public DataTemplate HyperlinkTemplate { get; set; }
		public DataTemplate InfoHighlightTemplate { get; set; }
		public DataTemplate ActionButtonTemplate { get; set; }
		public DataTemplate FeedbackTemplate { get; set; }

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {
			var type = ((Element)item).type;
			if(type == Constants.MsgBodyElements.label) return LabelTemplate;
			if(type == Constants.MsgBodyElements.phone) return PhoneDialerTemplate;
			if(type == Constants.MsgBodyElements.email) return EmailTemplate;
			if(type == Constants.MsgBodyElements.hyperlink) return HyperlinkTemplate;
			if(type == Constants.MsgBodyElements.infoHighlight) return InfoHighlightTemplate;
			if(type == Constants.MsgBodyElements.actionButton) return ActionButtonTemplate;
			if(type == Constants.MsgBodyElements.feedback) return FeedbackTemplate;
			return ParagraphTemplate;
		}
	}
}

using DALVINOR.MAP.Views;
using Xamarin.Forms;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    public class PopupLayoutTests
    {
        [Fact]
        public void A_popup_covers_the_page_content_until_dismissed()
        {
            var pageContent = new Label();
            var popupLayout = new PopupLayout { PageContent = pageContent };
            var page = new ContentPage { Content = popupLayout };
            var layout = (RelativeLayout)popupLayout.Content;

            popupLayout.ShowPopup(new ContentView { WidthRequest = 125, HeightRequest = 125 });
            Assert.Equal(3, layout.Children.Count);
            Assert.Same(pageContent, layout.Children[0]);
            // Only a popup placed by constraints counts as custom; expense pages rebuild those on resize.
            Assert.False(popupLayout.IsShowingCustomPopup);

            popupLayout.ShowPopup(new ContentView(), Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));
            Assert.Equal(3, layout.Children.Count);
            Assert.True(popupLayout.IsShowingCustomPopup);

            popupLayout.DismissPopup();
            Assert.Equal(new View[] { pageContent }, layout.Children);
            Assert.False(popupLayout.IsShowingCustomPopup);
            Assert.Same(popupLayout, page.Content);
        }
    }
}

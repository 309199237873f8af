using Xamarin.Forms;

namespace DALVINOR.MAP.Views
{
    /// <summary>
    /// Hosts a page's content and lays one popup view over it. While a popup shows, a transparent
    /// layer covers the content so it cannot be touched.
    /// </summary>
    public class PopupLayout : ContentView
    {
        private readonly RelativeLayout _layout;
        private readonly ContentView _background;
        private View _content;
        private View _popup;

        public PopupLayout()
        {
            _layout = new RelativeLayout();
            _background = new ContentView { BackgroundColor = Color.Transparent };
            Content = _layout;
        }

        /// <summary>
        /// The page's content; it fills the layout and stays under any popup.
        /// </summary>
        public View PageContent
        {
            get => _content;
            set
            {
                if (_content != null)
                {
                    _layout.Children.Remove(_content);
                }

                _content = value;

                if (_content != null)
                {
                    _layout.Children.Add(_content, Constraint.Constant(0), Constraint.Constant(0),
                        Constraint.RelativeToParent(parent => parent.Width),
                        Constraint.RelativeToParent(parent => parent.Height));
                    _layout.LowerChild(_content);
                }
            }
        }

        /// <summary>
        /// True only while a popup placed by constraints shows; a centred popup is not custom.
        /// </summary>
        public bool IsShowingCustomPopup { get; private set; }

        /// <summary>
        /// Shows the view centred over the page content, replacing any popup that shows.
        /// </summary>
        public void ShowPopup(View popupView)
        {
            ShowPopup(popupView,
                Constraint.RelativeToParent(parent => (parent.Width - popupView.WidthRequest) / 2),
                Constraint.RelativeToParent(parent => (parent.Height - popupView.HeightRequest) / 2));
            IsShowingCustomPopup = false;
        }

        /// <summary>
        /// Shows the view at the given position and size over the page content, replacing any
        /// popup that shows.
        /// </summary>
        public void ShowPopup(View popupView, Constraint xConstraint, Constraint yConstraint, Constraint widthConstraint = null, Constraint heightConstraint = null)
        {
            DismissPopup();

            _layout.Children.Add(_background, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            _layout.Children.Add(popupView, xConstraint, yConstraint, widthConstraint, heightConstraint);

            _popup = popupView;
            IsShowingCustomPopup = true;
        }

        /// <summary>
        /// Removes the popup, if any; the page content stays.
        /// </summary>
        public void DismissPopup()
        {
            if (_popup == null)
            {
                return;
            }

            _layout.Children.Remove(_popup);
            _layout.Children.Remove(_background);
            _popup = null;
            IsShowingCustomPopup = false;
        }
    }
}

using Xamarin.Forms;

namespace DALVINOR.MAP.Data.Models
{
    /// <summary>
    /// A class used for accordion items
    /// </summary>
    public class AccordionButton 
        : Button
    {
        /// <summary>
        /// The accordions expand property
        /// </summary>
        bool mExpand;

        /// <summary>
        /// Constructor
        /// </summary>
        public AccordionButton()
        {
            // Sets the default look of each accordion header button: it fills the width and has a
            // white 3-unit border.
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.StartAndExpand;
            BorderColor = Color.White;
            CornerRadius = 1;
            BorderWidth = 3;
        }
        /// <summary>
        /// Accordion expand 
        /// </summary>
        public bool Expand
        {
            get { return mExpand; }
            set { mExpand = value; }
        }

        /// <summary>
        /// Accordion body content
        /// </summary>
        public ContentView AssosiatedContent { get; set; }
    }
}

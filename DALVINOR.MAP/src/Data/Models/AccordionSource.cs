using Xamarin.Forms;

namespace DALVINOR.MAP.Data.Models
{
   /// <summary>
   /// A class used for accordion data sources
   /// </summary>
    public class AccordionSource
    {
        /// <summary>
        /// Accordions header text
        /// </summary>
        public string HeaderText{ get; set; }
        /// <summary>
        /// Accordions text color
        /// </summary>
        public Color HeaderTextColor { get; set; }
        /// <summary>
        /// Accordions background color
        /// </summary>
        public Color HeaderBackGroundColor { get; set; }
        /// <summary>
        /// Accordions body content
        /// </summary>
        public View ContentItems { get; set; }

    }
}

/*
 * Shows the feedback form by building a FeedbackViewModel from optional prefill text, category and
 * subcategory, and making it the page's binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Essentials;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage
    {
        #region Private Members
        private readonly FeedbackViewModel _viewModel;
        #endregion

        #region ctor
        /// <summary>
        /// Passes null for all three values; code that creates pages by reflection needs a true
        /// parameterless constructor, because optional parameters don't make one.
        /// </summary>
        public FeedbackPage() : this(null, null, null)
        {
        }
        /// <summary>
        /// ctor
        /// </summary>

        public FeedbackPage(string additionalText = null, string category = null, string subCategory = null)
        {
            InitializeComponent();

			if(_viewModel == null)
			{
                _viewModel = new FeedbackViewModel(additionalText, category, subCategory);
			}
            
            // Bindings declared in the page's XAML resolve against this view model.
            BindingContext = _viewModel;
        }
        #endregion
    }
}

/*
 * Builds its view model from an employee number, forwards appearing to it, and keeps one button's
 * text in step with the expanders in a container. Tapping the button flips the text and applies it
 * to every expander, while tapping an expander recomputes the text.
 */
using System;
using Xamarin.Forms;
using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Forms.Internals;
using Xamarin.CommunityToolkit.UI.Views;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationPreferencesSubscriptionsAccordionViewPage : ContentPage
    {
        /// <summary>
        /// The button text doubles as state: showing this means the next tap expands.
        /// </summary>
        const string ExpandAll = "EXPAND ALL";
        const string CollapseAll = "COLLAPSE ALL";
        NotificationPreferencesSubscriptionViewModel _vm;


        public NotificationPreferencesSubscriptionsAccordionViewPage(string employeeNumber)
        {
            InitializeComponent();
            ExpandCollapseAllButton.Text = ExpandAll;
            BindingContext = _vm = new NotificationPreferencesSubscriptionViewModel(employeeNumber);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
        void ExpandCollapseAllLabel_Tapped(object sender, EventArgs e)
        {            
            ExpandCollapseAllButton.Text = (ExpandCollapseAllButton.Text) == ExpandAll ? CollapseAll : ExpandAll;
            // Text was flipped first, so "EXPAND ALL" becomes "COLLAPSE ALL", giving true, and all
            // expand.
            var expandAll = ExpandCollapseAllButton.Text != ExpandAll;
            
            // Every child must be an Expander or the cast throws.
            ExpanderControlParent.Children.ForEach((control) =>
            {
                ((Expander)control).IsExpanded = expandAll;

            });
        }
        void Expander_Tapped(object sender, EventArgs e)
        {
            var expander = true;
            foreach (var control in ExpanderControlParent.Children)
            {
                if (!((Expander)control).IsExpanded)
                { expander = false; break; }
            }
            // One closed expander gives EXPAND ALL; an empty container gives COLLAPSE ALL.
            ExpandCollapseAllButton.Text = expander ? CollapseAll : ExpandAll;
        }
    }
}

using DALVINOR.MAP.Pages.ExpensePages;

namespace DALVINOR.MAP.Pages
{
    public partial class ApplicationSettingsTabbedPage
    {
        private ExpenseProfileSettingsPage ExpenseProfileSettingsPage;

        /// <summary>
        /// The expense pages open the settings on the expense profile; its tab is added the first
        /// time.
        /// </summary>
        public void ToExpenseProfileSettings()
        {
            if (ExpenseProfileSettingsPage == null)
            {
                ExpenseProfileSettingsPage = new ExpenseProfileSettingsPage(true);
                Children.Add(ExpenseProfileSettingsPage);
            }

            CurrentPage = ExpenseProfileSettingsPage;
        }
    }
}

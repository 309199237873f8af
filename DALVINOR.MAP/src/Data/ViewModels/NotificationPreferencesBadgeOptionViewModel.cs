/*
 * Backs a badge count settings screen where exactly one BadgeCountOption is chosen, like a radio
 * group. The constructor builds one BadgeOptionsEnums row per enum name and checks the one that
 * equals App.BadgeCountOptionSelected. Selecting a row through OptionSelectedCommand updates that
 * app-wide value, rechecks the rows, saves the choice to the notification preferences repository
 * and then refreshes the badge count.
 */
using System;
using System.Collections.ObjectModel;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <inheritdoc />
    public class NotificationPreferencesBadgeOptionViewModel : ObservableObject
    {
        private bool isBusy;
        /// <summary>
        /// A snapshot of the app-wide option, taken when the view model is created.
        /// </summary>
        private BadgeCountOption _badgeCountSelection = App.BadgeCountOptionSelected;

        public NotificationPreferencesBadgeOptionViewModel()
        {
            Title = "Badge Options";

            OptionSelectedCommand =
                new Command<BadgeOptionsEnums>(OnOptionSelected, CanExecuteCommand);

            foreach (var value in Enum.GetNames(typeof(BadgeCountOption)))
                BadgeCountOptions.Add(new BadgeOptionsEnums
                {
                    Name = value,
                    IsChecked = value == Enum.GetName(typeof(BadgeCountOption), App.BadgeCountOptionSelected)
                });
        }

        public ObservableCollection<BadgeOptionsEnums> BadgeCountOptions { get; set; } = new ObservableCollection<BadgeOptionsEnums>();
        
        /// <summary>
        /// Get or setst the IsBusy boolean
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public int BadgeCountOptionSelected
        {
            get => (int) _badgeCountSelection;
            set
            {
                // An integer with no matching BadgeCountOption member is ignored and raises no
                // change notification.
                if (Enum.IsDefined(typeof(BadgeCountOption), value))
                {
                    _badgeCountSelection = (BadgeCountOption) value;
                    OnPropertyChanged();
                }
            }
        }

        public string Title { get; set; }

        public Command OptionSelectedCommand { get; }

        private bool CanExecuteCommand(object obj)
        {
            return !IsBusy;
        }

        private async void OnOptionSelected(BadgeOptionsEnums option)
        {
            // Blocks a second selection while the previous save and badge refresh are still
            // running.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                foreach (var badgeOption in BadgeCountOptions)
                    if (badgeOption.Name == option.Name)
                    {
                        // Only the row whose name matches is checked, and every other row is
                        // cleared.
                        App.BadgeCountOptionSelected =
                            (BadgeCountOption) Enum.Parse(typeof(BadgeCountOption), option.Name);
                        badgeOption.IsChecked = true;
                    }
                    else
                    {
                        badgeOption.IsChecked = false;
                    }

                await App.NotificationPreferencesRepo.UpdateAsync(data =>
                {
                    // The choice is saved as the enum's integer value in MessageCountType.
                    data.MessageCountType = (int) App.BadgeCountOptionSelected;
                });

                App.IsNotificationCountInSync = true;
                await SharedNotificationHelper.GetBadgeCount();
            }
            catch (Exception e)
            {
            }
            finally
            {
                // Reset in finally, so a failed save, whose exception is swallowed, does not leave
                // the screen stuck in the busy state.
                IsBusy = false;
            }
        }
    }

    public class BadgeOptionsEnums : ObservableObject
    {
        private bool isChecked;

        public string Name { get; set; }

        public bool IsChecked
        {
            get => isChecked;
            // SetProperty raises PropertyChanged only when the value changes, so bound check marks
            // update as rows are toggled.
            set => SetProperty(ref isChecked, value);
        }
    }
}

/*
 * Backs the text size screen, where three named options map to scale factors and the option
 * matching the stored preference starts checked. Choosing an option checks only that one, saves
 * its factor to the notification preferences and asks the shared theme manager to refresh the font
 * sizes. IsBusy keeps selections from overlapping while the save runs.
 */
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class NotificationPreferencesFontSizeViewModel : ObservableObject
    {
        #region Observables

        bool isBusy;
        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }

        public string Title { get; set; }

        double timestampFontSize = NotificationFontSizes.Default;
        public double TimestampFontSize { get => timestampFontSize; set => SetProperty(ref timestampFontSize, value); }

        double messageFontSize = NotificationFontSizes.Default;
        public double MessageFontSize { get => messageFontSize; set => SetProperty(ref messageFontSize, value); }

        string fontSizeLabel;
        public string FontSizeLabel { get => fontSizeLabel; set => SetProperty(ref fontSizeLabel, value); }

        public List<FontSizeOptions> Options { get;  } = new List<FontSizeOptions>();
        public NotificationThemeManager ThemeManager { get; }

        public Command OptionSelectedCommand { get; }

        #endregion

        public NotificationPreferencesFontSizeViewModel()
        {
            Title = $"Text Size Options";
            ThemeManager = NotificationThemeManager.Instance;

            OptionSelectedCommand = new Command<FontSizeOptions>(OnOptionSelected, CanExecuteCommand);

            Options.Add(new FontSizeOptions
            {
                Name = "Small",
                Factor = NotificationFontSizes.SmallFactor,
            });
            Options.Add(new FontSizeOptions
            {
                Name = "Default",
                Factor = NotificationFontSizes.DefaultFactor,
            });
            Options.Add(new FontSizeOptions
            {
                Name = "Large",
                Factor = NotificationFontSizes.LargeFactor,
            });

            var prefs = App.NotificationPreferencesRepo.Get();
            // This is an exact comparison of doubles, so only an option whose factor equals the
            // stored one is checked; if none matches, none is checked.
            Options.ForEach(o => o.IsChecked = prefs.FontSizeFactor == o.Factor);
        }

        private bool CanExecuteCommand(object obj)
        {
            return !IsBusy;
        }

        async void OnOptionSelected(FontSizeOptions option)
        {
            if (IsBusy)
                return;

            // Any failure while saving or refreshing is swallowed, and the finally block still
            // clears IsBusy.
            try
            {
                // Stays 0 unless an option in the list has the same Name as the one chosen.
                double factor = 0;
                IsBusy = true;
                foreach (var op in Options)
                {
                    if (op.Name == option.Name)
                    {
                        op.IsChecked = true;
                        factor = option.Factor;
                    }
                    else
                    {
                        op.IsChecked = false;
                    }
                }

                // The preference is written before the theme refresh is awaited.
                await App.NotificationPreferencesRepo.UpdateAsync(a =>
                {
                    a.FontSizeFactor = factor;
                });

                await ThemeManager.Fontsizes.RefreshFactorAsync();

            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// One selectable entry; IsChecked raises change notifications, so the list updates its check
    /// marks when OnOptionSelected changes them.
    /// </summary>
    public class FontSizeOptions : ObservableObject
    {
        public string Name { get; set; }
        public double Factor { get; set; }

        bool isChecked;
        public bool IsChecked { get => isChecked; set => SetProperty(ref isChecked, value); }
    }
}

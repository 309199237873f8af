using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using Microsoft.AppCenter.Crashes;
using Plugin.Media.Abstractions;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class ExpenseClaimPage : BaseCreateEditExpensePage
    {
        #region Methods

#if false // sets a LoadDataTemplate member with a markup library's Bind/Row/Column, which exist nowhere here (README, "Not built here")
        /// <summary>
        /// Builds the header row template: category long name on the left taking the remaining
        /// width, short name pinned to the right at its own width.
        /// </summary>
        private void SetLoadDataTemplate()
        {
            // The factory runs once per row created, so every header row gets its own grid and
            // labels.
            LoadDataTemplate = new DataTemplate(() => {
                try
                {
                    return new ViewCell
                    {
                        View = new Grid
                        {
                            BackgroundColor = ConstantColors.DalvinorBlueColor,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Padding = new OnIdiom<Thickness>
                            {
                                Phone = new Thickness(5, 0),
                                Tablet = new Thickness(15, 0)
                            },
                            ColumnSpacing = new OnIdiom<double> {
                                Phone = 5,
                                Tablet = 10
                            },
                            RowDefinitions =
                            {
                                new RowDefinition {
                                    Height = GridLength.Parse("*")
                                }
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition {
                                    // Star column takes whatever width the Auto column for
                                    // ShortName leaves, so a long LongName shrinks first while
                                    // ShortName keeps its full width.
                                    Width = GridLength.Parse("*")
                                },
                                new ColumnDefinition
                                {
                                    Width = GridLength.Parse("Auto")
                                }
                            },
                            Children =
                            {
                                new ExtendedLabel
                                {
                                    // Cast fails if the "BaseLabelStyle" resource is missing or is
                                    // not a Style; that exception lands in the catch below.
                                    Style = (Style) Application.Current.Resources["BaseLabelStyle"],
                                    FontAttributes = FontAttributes.Bold,
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                    TextColor = Color.White,
                                    VerticalOptions = LayoutOptions.Center
                                }.Bind(Label.TextProperty, "LongName")
                                .Row(0).Column(0),
                                new Label
                                {
                                    Style = (Style) Application.Current.Resources["BaseLabelStyle"],
                                    TextColor = Color.White,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.End
                                }.Bind(Label.TextProperty, "ShortName")
                                .Row(0).Column(1)
                            }
                        }
                    };
                }
                catch (Exception ex)
                {
                    // A failure building the row is reported to App Center instead of crashing the
                    // list, but the template then returns null, so the row gets no cell.
                    Crashes.TrackError(ex);
                    return null;
                }
            });
        }
#endif

        /// <summary>
        /// Claim row template: a TextCell bound to MainText and DetailText, with Delete and Edit
        /// context actions.
        /// </summary>
        private DataTemplate CreateClaimItemTemplate()
        {
            return new DataTemplate(() => {
                var textCell = new TextCell();
                textCell.SetBinding(TextCell.TextProperty, "MainText");
                textCell.SetBinding(TextCell.DetailProperty, "DetailText");
                // ClassId carries the HasValidationErrors value so OnTextCellBindingContextChanged
                // can read it from the cell.
                textCell.SetBinding(Element.ClassIdProperty, "HasValidationErrors");
                // Subscribed before any binding context arrives, so the handler also runs when a
                // recycled cell receives a new item.
                textCell.BindingContextChanged += OnTextCellBindingContextChanged;

                var deleteItem = new MenuItem
                {
                    Text = "Delete",
                    IsDestructive = true
                };
                deleteItem.Clicked += OnDelete;
                // Delete is added before Edit, so it comes first in the context menu;
                // IsDestructive marks it as the destructive action.
                textCell.ContextActions.Add(deleteItem);

                var editItem = new MenuItem
                {
                    Text = "Edit"
                };
                editItem.Clicked += OnEdit;
                textCell.ContextActions.Add(editItem);

                return textCell;
            });
        }

        #endregion
    }
}

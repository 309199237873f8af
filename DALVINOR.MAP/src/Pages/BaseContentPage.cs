/*
 * Base page that, on Android only, replaces the navigation bar title area with a horizontal row
 * holding a logo image button and a bold white label.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
	public class BaseContentPage : ContentPage, INotifyPropertyChanged
	{
		protected BaseContentPage() : base()
		{ }

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (App.IsAndroid)
			{
				// Title is read each time the page appears, so a title set before appearing is
				// shown, but later changes wait for the next appearance.
				NavigationPage.SetTitleView(this, new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Children =
					{
						new ImageButton
						{
							Source = "apalogo.png",
							BackgroundColor = Color.Transparent
						},
						new Label
						{
							Text = Title,
							TextColor = Color.White,
							FontAttributes = FontAttributes.Bold,
							FontSize = 18,
							VerticalTextAlignment = TextAlignment.Center

						},
					}
				});
			}
		}
	}
}

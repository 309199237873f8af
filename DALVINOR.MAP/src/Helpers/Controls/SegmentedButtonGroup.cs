using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	/// <summary>
	/// A row of buttons of which one is selected. A tap selects its button and runs Command with
	/// the button's title; setting SelectedIndex only redraws.
	/// </summary>
	public class SegmentedButtonGroup : ContentView {
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SegmentedButtonGroup), -1, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonGroup)bindable).UpdateColors());
		public int SelectedIndex {
			get { return (int)GetValue(SelectedIndexProperty); }
			set { SetValue(SelectedIndexProperty, value); }
		}

		public ICommand Command { get; set; }

		public int CornerRadius { get; set; }

		private readonly Grid _grid = new Grid { ColumnSpacing = 0 };
		private ObservableCollection<SegmentedButton> _segmentedButtons;

		public ObservableCollection<SegmentedButton> SegmentedButtons {
			get { return _segmentedButtons; }
			set {
				_segmentedButtons = value;
				CreateButtons();
			}
		}

		public SegmentedButtonGroup() {
			Content = _grid;
		}

		private void CreateButtons() {
			_grid.Children.Clear();
			_grid.ColumnDefinitions.Clear();
			if(_segmentedButtons == null) {
				return;
			}

			for(var index = 0; index < _segmentedButtons.Count; index++) {
				var segmentedButton = _segmentedButtons[index];
				var buttonIndex = index;
				var button = new Button {
					Text = segmentedButton.Title,
					AutomationId = segmentedButton.AutomationId,
					CornerRadius = CornerRadius,
					BorderWidth = 1,
					BorderColor = ConstantColors.DalvinorBlueColor
				};
				button.Clicked += (sender, e) => {
					SelectedIndex = buttonIndex;
					Command?.Execute(segmentedButton.Title);
				};
				_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				_grid.Children.Add(button, index, 0);
			}
			UpdateColors();
		}

		private void UpdateColors() {
			for(var index = 0; index < _grid.Children.Count; index++) {
				var button = (Button)_grid.Children[index];
				var isSelected = index == SelectedIndex;
				button.BackgroundColor = isSelected ? ConstantColors.DalvinorBlueColor : Color.White;
				button.TextColor = isSelected ? Color.White : ConstantColors.DalvinorBlueColor;
			}
		}
	}
}

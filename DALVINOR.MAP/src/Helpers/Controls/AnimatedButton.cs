/*
 * A Button that plays a short shrink-and-restore scale animation on each click, attaching its
 * click handler while it has a parent and detaching it once removed.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	public class AnimatedButton : Button
	{
		public AnimatedButton()
		{
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();
			if(Parent == null)
			{
				Clicked -= OnAnimateClicked;
				return;
			}

			// Removing the handler first keeps it attached only once, even if the parent is set
			// repeatedly.
			Clicked -= OnAnimateClicked;
			Clicked += OnAnimateClicked;
		}

		static void OnAnimateClicked(object sender, System.EventArgs eventArgs)
		{
			var button = (VisualElement)sender;
			uint length;
            if (DisplayHelper.ConvertToAnimationLength(90, out length))
			{
				// This check stops rapid taps from starting overlapping scale animations.
				if (!button.AnimationIsRunning("ScaleTo"))
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await button.ScaleTo(.85, length, Easing.CubicInOut);
						await Task.Delay(100);
						await button.ScaleTo(1, length, Easing.CubicInOut);
					});
				}
			}
		}
	}
}

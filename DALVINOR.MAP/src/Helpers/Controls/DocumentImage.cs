using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls
{
	/// <summary>
	/// The receipt and pre-approval images of the business meal page. IsLoading is the image's own
	/// loading state, which the page also sets while a photo is taken, picked or removed.
	/// </summary>
	public class DocumentImage : Image
	{
		public new bool IsLoading
		{
			get => base.IsLoading;
			set => ((IImageController)this).SetIsLoading(value);
		}
	}
}

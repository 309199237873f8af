/*
 * Keeps image bytes as Base64 text in Xamarin.Essentials Preferences, keyed by file name;
 * SaveToDisk encodes them, and the readers return that text or an ImageSource over its decoded
 * bytes.
 */
using System;
using System.IO;

using DALVINOR.MAP.Interfaces.Service_Interfaces;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Infrastructure.Services
{
	public class ImageService : BaseService, IImageService
	{
		static ImageService _Instance;
		public static ImageService Instance
		{
			get
			{
				return _Instance ??= new ImageService();
			}
		}

		public void SaveToDisk(string imageFileName, byte[] imageAsBase64String)
		{
			// Saving under an existing name replaces the earlier image.
			Preferences.Set(imageFileName, Convert.ToBase64String(imageAsBase64String));
		}

		public string GetImageStringFromDisk(string imageFileName)
		{
			return Preferences.Get(imageFileName, string.Empty);
		}

		public ImageSource GetFromDisk(string imageFileName)
		{
			var imageAsBase64String = Preferences.Get(imageFileName, string.Empty);
			// The factory decodes the text again each time the image source asks for a stream.
			return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(imageAsBase64String)));
		}
	}
}

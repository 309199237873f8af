/*
 * Handles the WebView's browser-level requests: geolocation prompts are granted at once, and file
 * upload prompts open a dialog to take a photo or pick images from the library. OnShowFileChooser
 * stores the WebView's callback, starts the camera or the picker through MainActivity with a
 * request code, and OnActivityResult later answers that callback with the chosen URIs or null. The
 * camera path keeps its target URI in _localPhotoUri, which is where the result is read from.
 * CancelUpload and OnActivityResult both clear the stored callback, so each upload request is
 * answered at most once.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Webkit;


namespace DALVINOR.MAP.Droid.Helpers
{
    public class ChromeClient : WebChromeClient
    {
        /// <summary>
        /// The pending answer for the current upload prompt; null when no prompt is waiting.
        /// </summary>
        IValueCallback _fileUploadCallback;
        /// <summary>
        /// A MediaStore entry created before the camera starts; the photo is written into it, and
        /// it becomes the camera result.
        /// </summary>
        Android.Net.Uri _localPhotoUri;

        public ChromeClient() : base()
        {

        }

        public ChromeClient(System.IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {

        }

        /// <summary>
        /// The final false grants access to the origin for this prompt only, without keeping the
        /// grant for later ones.
        /// </summary>
        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            //handled with xamarin.essentials
            callback.Invoke(origin, true, false);
        }

        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            // Returns true on every path, which tells the WebView that this client handles the
            // chooser.
            if(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                try
                {
                    var currentActivity = Xamarin.Essentials.Platform.CurrentActivity as MainActivity;
                    // Stored before the dialog opens, so whichever choice the user makes can
                    // answer it later.
                    _fileUploadCallback = filePathCallback;

                    var alertAppTitle = "Select Photo";

                    string[] alertItems =
                    {
                        "Take Photo",
                        "Choose from Library",
                        "Cancel",
                    };

                    using(var builder = new AlertDialog.Builder(currentActivity))
                    {
                        builder.SetTitle(alertAppTitle);
                        builder.SetItems(alertItems, (d, args) =>
                        {
                            // args.Which is the index into alertItems: 0 is the camera, 1 the
                            // library and 2 cancel.
                            if(args.Which == 0)
                            {
                                var cameraIntent = new Intent(MediaStore.ActionImageCapture);

                                // Inserting an empty ContentValues row yields a new image URI, on
                                // external storage when it is mounted and on internal storage
                                // otherwise.
                                var mediaState = Environment.MediaMounted;
                                var equals = Environment.ExternalStorageState.Equals(mediaState);

                                // Photo will be saved to SD card
                                _localPhotoUri = currentActivity.ContentResolver.Insert(equals
                                    ? MediaStore.Images.Media.ExternalContentUri
                                    : MediaStore.Images.Media.InternalContentUri, new ContentValues());

                                // "output" is the camera intent extra that names where the
                                // full-size photo is saved.
                                cameraIntent.PutExtra("output", _localPhotoUri);

                                currentActivity.StartActivity(cameraIntent, Constants.UseCamera_ResultCode, OnActivityResult);
                            }
                            else if(args.Which == 1)
                            {
                                // Starts from the WebView's own chooser intent, then limits it to
                                // openable images and allows more than one pick.
                                var filechooserIntent = fileChooserParams.CreateIntent();
                                filechooserIntent.AddCategory(Intent.CategoryOpenable);
                                filechooserIntent.SetType("image/*");
                                filechooserIntent.PutExtra(Intent.ExtraAllowMultiple, true);
                                currentActivity.StartActivity(filechooserIntent, Constants.FileChooser_ResultCode, OnActivityResult);
                            }
                            else
                            {
                                CancelUpload();
                            }
                        });
                        // Dismissing the dialog with back or an outside tap also cancels, so the
                        // WebView still gets a null answer.
                        builder.Show().CancelEvent += (s, e) => CancelUpload();
                    }
                    

                    return true;
                }
                catch(System.Exception)
                { }
            }

            return true;
        }

        /// <summary>
        /// Sending null tells the WebView the upload was cancelled; clearing the field makes a
        /// second call do nothing.
        /// </summary>
        void CancelUpload()
        {
            _fileUploadCallback?.OnReceiveValue(null);
            _fileUploadCallback = null;
        }

        #region IUploadCallback

        protected void OnActivityResult(int requestCode, [GeneratedEnumAttribute] Result resultCode, Intent data)
        {
            // Returns at once when no upload is pending, for example when a result arrives after
            // CancelUpload.
            if(_fileUploadCallback == null)
                return;

            Android.Net.Uri[] result = null;

            try
            {
                if(requestCode == Constants.FileChooser_ResultCode)
                {
                    if(resultCode != Result.Ok)
                    {
                        result = null;
                    }
                    else
                    {
                        var dataString = data.DataString;
                        var clipData = data.ClipData;

                        // Several picks arrive in ClipData, one URI per item.
                        if(clipData != null)
                        {
                            result = new Android.Net.Uri[clipData.ItemCount];

                            for(int i = 0; i < result.Length; i++)
                            {
                                result[i] = clipData.GetItemAt(i).Uri;
                            }
                        }

                        // A single pick arrives as the data string; when both are set, this
                        // one-element array replaces the ClipData array.
                        if(dataString != null)
                            result = new Android.Net.Uri[] { Android.Net.Uri.Parse(dataString) };
                    }
                }
                else if(requestCode == Constants.UseCamera_ResultCode)
                {
                    if(resultCode != Result.Ok)
                    {
                        result = null;
                    }
                    else
                    {
                        // use the value we stored earlier instead of the data.  I was having a problem with the 
                        // value in the data.  It is probably a scoping issue, but whatever, it wasn't working and
                        // this is the workaround.
                        if(_localPhotoUri != null)
                        {
                            // The stored URI is copied by parsing its string form.
                            result = new Android.Net.Uri[] { Android.Net.Uri.Parse(_localPhotoUri.ToString()) };
                        }
                    }
                }

                _fileUploadCallback.OnReceiveValue(result);
            }

            catch(System.Exception)
            { }

            // Cleared even after a swallowed exception, so the next prompt starts with no stale
            // callback.
            _fileUploadCallback = null;
        }


        #endregion
    }
}

// Stand-in for AndroidX.AppCompat: the activity base of Xamarin.Forms' activity, and the toolbar view
// (with no native menu here: the stand-in device shows Xamarin.Forms' toolbar items).
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public IMenu Menu { get; } = new EmptyMenu();

        sealed class EmptyMenu : IMenu
        {
            public int Size() => 0;

            public IMenuItem GetItem(int index) => null;
        }
    }
}

/*
 * Defines how Android typefaces are stored, removed and looked up under string keys.
 */
using Android.Graphics;

namespace DALVINOR.MAP.Droid.Helpers
{
    public interface ITypefaceCache
    {
        void StoreTypeface(string key, Typeface typeface);

        void RemoveTypeface(string key);

        Typeface RetrieveTypeface(string key);
    }
}

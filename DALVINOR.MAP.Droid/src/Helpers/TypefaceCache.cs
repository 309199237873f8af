using Android.Content.Res;
using Android.Graphics;

namespace DALVINOR.MAP.Droid.Helpers;

/// <summary>
/// Class for managing a static cache of readonly Android <see cref="Typeface" />s that can be used for off-screen text measurement.
/// </summary>
public static class TypefaceCache
{
    private static ITypefaceCache? _sharedCache;

    /// <summary>
    /// Gets or sets the shared cache <see cref="ITypefaceCache" />. If not set, this will use a <see cref="DefaultTypefaceCache" />.
    /// <para>This is the default recommended way to use the TypefaceCache.</para>
    /// <para>If setting a new instance of <see cref="ITypefaceCache" />, be sure to call <see cref="DefaultTypefaceCache.PurgeCache"/> on <see cref="DefaultTypefaceCache" /> if that is the Shared Cache being replaced.</para>
    /// </summary>
    public static ITypefaceCache SharedCache
    {
        // Created lazily on first read; setting null makes the next read build a fresh default.
        get { return _sharedCache ?? (_sharedCache = new DefaultTypefaceCache()); }
        // Exact-type check: only a DefaultTypefaceCache itself is purged, not a subclass, and a
        // replaced custom cache is left to the caller to clean up.
        set
        {
            // if we're replacing an existing instance of DefaultTypefaceCache, then we need to clean up
            if ((_sharedCache != null) && (_sharedCache.GetType() == typeof(DefaultTypefaceCache)))
            {
                // clear the cache
                ((DefaultTypefaceCache)_sharedCache).PurgeCache();
            }

            _sharedCache = value;
        }
    }
}

using System.Collections.Generic;

using Android.Graphics;

namespace DALVINOR.MAP.Droid.Helpers;

/// <summary>
/// The default <see cref="ITypefaceCache" />: typefaces kept by key until removed or purged.
/// </summary>
public class DefaultTypefaceCache : ITypefaceCache
{
    private readonly Dictionary<string, Typeface> _cache = new Dictionary<string, Typeface>();

    public void StoreTypeface(string key, Typeface typeface) => _cache[key] = typeface;

    public void RemoveTypeface(string key) => _cache.Remove(key);

    public Typeface RetrieveTypeface(string key) => _cache.TryGetValue(key, out var typeface) ? typeface : null;

    public void PurgeCache() => _cache.Clear();
}

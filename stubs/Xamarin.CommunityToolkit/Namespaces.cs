// Stand-in for Xamarin.CommunityToolkit: its Extensions namespace, which DALVINOR.MAP imports but takes nothing from.
// A namespace exists only through a type in it, hence this empty internal marker.
namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for Xamarin.CommunityToolkit: its Helpers and Extensions namespaces, which 001 imports but takes
// nothing from. A namespace exists only through a type in it, hence these empty internal markers.
namespace Xamarin.CommunityToolkit.Helpers
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT: Init() is called at start so that this assembly is loaded
// before any XAML names a type under xmlns:xct (Xamarin.Forms finds XmlnsDefinition only in loaded assemblies).
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

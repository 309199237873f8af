/*
 * Pairs a page name and an optional untyped parameter with one of the four NavMessage.Type values.
 */
namespace DALVINOR.MAP.Data.Models
{
    public class NavMessage
    {
        public enum Type
        {
            NewPage,
            NewNavigation,
            PushAsync,
            PushModalAsync
        }

        public string? Page { get; set; }

        public object? Param { get; set; }

        public Type ViewType { get; set; }
    }
}

/*
 * An app version and platform pair, plus a response wrapper holding a status code, a message and
 * an optional version.
 */
namespace DALVINOR.MAP.Data.Models
{
    public class RequiredAppUpdateVersion
    {
        public int Id { get; set; }
        public string? AppVersion { get; set; }
        public string? AppPlatform { get; set; }
    }

    public class RequiredAppUpdateVersionResponse
    {
        public int StatusCode { get; set; }
        public string? StatusMessage { get;  set; }
        public RequiredAppUpdateVersion? Object { get; set; }
    }
}

using DALVINOR.MAP.Data.ViewModels;

namespace DALVINOR.MAP.RegistrationServices.Client
{
    public class FeedbackRequest
    {
        public FeedbackType FeedbackType { get; set; }
        public string FeedbackContent { get; set; }
        public ClientInformation ClientInfo { get; set; }
    }

    public class ClientInformation
    {
        public string AppVersion { get; set; }
        public PlatformType Platform { get; set; }
        public string PlatformVersion { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }

    public enum PlatformType
    {
        Android,
        Ios
    }
}

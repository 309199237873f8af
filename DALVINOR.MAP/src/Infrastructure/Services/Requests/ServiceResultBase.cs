/*
 * Plain holder for one request's outcome, filled by HTTPRequestCommandBase.Execute and by
 * subclasses' ProcessResponse.
 */
namespace DALVINOR.MAP.Infrastructure.Services.Requests
{
    public class ServiceResultBase : IServiceResult
    {
        public bool IsSuccess { get; set; }
        public bool AuthorizationFailed { get ; set; }
        public string JsonReponse { get; set; }
        public string ErrorMessage { get; set; }
    }
}

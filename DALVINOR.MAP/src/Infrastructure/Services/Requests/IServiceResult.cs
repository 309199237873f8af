/*
 * Service call outcome: success and authorization-failure flags, the JSON text and an error
 * message.
 */
namespace DALVINOR.MAP.Infrastructure.Services.Requests
{
    public interface IServiceResult
    {
        bool IsSuccess { get; set; }
        bool AuthorizationFailed { get; set; }
        string JsonReponse { get; set; }
        string ErrorMessage { get; set; }
    }
}

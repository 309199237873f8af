using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.RegistrationServices.Client;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    /// <summary>
    /// Sends feedback to the service that the RegistrationServices client models describe.
    /// </summary>
    public interface IFeedbackServices
    {
        /// <summary>
        /// Submits user ratings, tags replies and feedback asynchronously to our feedback service.
        /// </summary>
        /// <returns>The service result.</returns>
        /// <param name="feedback">Feedback.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task<ServiceResult> SendFeedbackAsync(FeedbackRequest feedback, CancellationToken cancellationToken);
    }
}

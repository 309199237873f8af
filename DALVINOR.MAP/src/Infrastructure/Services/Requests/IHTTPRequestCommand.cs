/*
 * An HTTP request that declares whether it needs a token, which AuthTokenType it needs and whether
 * it needs a DNN cookie; running it yields an IServiceResult.
 */
using DALVINOR.MAP.Data.Models;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Infrastructure.Services.Requests
{
    public interface IHTTPRequestCommand
    {
        bool RequiresToken { get; set; }
        AuthTokenType TokenType { get; set; }
        bool RequiresDNNCookie { get; set; }
        Task<IServiceResult> Execute(CancellationToken cancellationToken);
    }
}

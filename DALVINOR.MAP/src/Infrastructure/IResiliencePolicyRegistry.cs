/*
 * Exposes a string-keyed Polly policy registry and three ready async policies: one for HTTP
 * responses, one for IdentityModel token responses and one for calls with no result.
 */
using IdentityModel.Client;
using Polly;
using Polly.Registry;
using System.Net.Http;

namespace DALVINOR.MAP.Infrastructure
{
    public interface IResiliencePolicyRegistry
    {
        IPolicyRegistry<string> Registry { get; }

        IAsyncPolicy<HttpResponseMessage> GetStandardHttpResilienceWithResponse();
        IAsyncPolicy<TokenResponse> GetStandardHttpResilienceWithTokenResponse();
        IAsyncPolicy GetStandardHttpResilienceVoid();
    }
}

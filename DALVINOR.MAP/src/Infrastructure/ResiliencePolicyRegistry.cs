using System;
using System.Net;
using System.Net.Http;
using IdentityModel.Client;
using Polly;
using Polly.Registry;

namespace DALVINOR.MAP.Infrastructure
{
    /// <summary>
    /// The app's named Polly policies: three retries, 1, 2 and 4 seconds apart, of failures that
    /// may pass (no connection, a timeout, a server error).
    /// </summary>
    public class ResiliencePolicyRegistry : IResiliencePolicyRegistry
    {
        const string WithResponse = "StandardHttpResilienceWithResponse";
        const string WithTokenResponse = "StandardHttpResilienceWithTokenResponse";
        const string Void = "StandardHttpResilienceVoid";

        public static IResiliencePolicyRegistry Instance { get; set; } = new ResiliencePolicyRegistry();

        public static void Init()
        {
            Instance = new ResiliencePolicyRegistry();
        }

        public IPolicyRegistry<string> Registry { get; } = new PolicyRegistry();

        public ResiliencePolicyRegistry()
        {
            Registry.Add(WithResponse, Policy<HttpResponseMessage>
                .Handle<HttpRequestException>()
                .OrResult(r => IsTransient(r.StatusCode))
                .WaitAndRetryAsync(3, Backoff));
            // IdentityModel returns failures as responses: a thrown exception, or an HTTP error.
            Registry.Add(WithTokenResponse, Policy<TokenResponse>
                .HandleResult(r => (r.ErrorType == ResponseErrorType.Exception && !(r.Exception is OperationCanceledException))
                    || (r.ErrorType == ResponseErrorType.Http && IsTransient(r.HttpStatusCode)))
                .WaitAndRetryAsync(3, Backoff));
            // A page that answered with an HTTP error is not tried again.
            Registry.Add(Void, Policy
                .Handle<WebException>(e => e.Status != WebExceptionStatus.ProtocolError)
                .Or<HttpRequestException>()
                .WaitAndRetryAsync(3, Backoff));
        }

        public IAsyncPolicy<HttpResponseMessage> GetStandardHttpResilienceWithResponse() => Registry.Get<IAsyncPolicy<HttpResponseMessage>>(WithResponse);

        public IAsyncPolicy<TokenResponse> GetStandardHttpResilienceWithTokenResponse() => Registry.Get<IAsyncPolicy<TokenResponse>>(WithTokenResponse);

        public IAsyncPolicy GetStandardHttpResilienceVoid() => Registry.Get<IAsyncPolicy>(Void);

        static bool IsTransient(HttpStatusCode statusCode) => statusCode == HttpStatusCode.RequestTimeout || (int)statusCode >= 500;

        static TimeSpan Backoff(int retry) => TimeSpan.FromSeconds(Math.Pow(2, retry - 1));
    }
}

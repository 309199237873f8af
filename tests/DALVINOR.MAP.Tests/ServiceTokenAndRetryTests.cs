using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Infrastructure.Services.Factories;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The services' requests go through HttpClientFactory to a handler of the test's own, as on
    /// a phone they go to the platform's handler; the factory and the clock are put back after.
    /// </summary>
    public class ServiceTokenAndRetryTests : IDisposable
    {
        readonly Infrastructure.Services.Factories.IHttpClientFactory _deviceFactory = HttpClientFactory.Instance;

        public void Dispose()
        {
            HttpClientFactory.Instance = _deviceFactory;
            SystemTime.Now = () => DateTime.Now;
        }

        [Fact]
        public async Task TokenService_reuses_a_cached_token_and_asks_again_once_it_has_expired()
        {
            var server = new Handler(n => Json(HttpStatusCode.OK, $"{{\"access_token\":\"token{n}\",\"token_type\":\"bearer\",\"expires_in\":3600}}"));
            HttpClientFactory.Init(server);
            var tokens = new TokenService("https://auth.test/adfs/oauth2/token", "client", new ResiliencePolicyRegistry(),
                new GenericRepository<TokenInfo>(), HttpClientFactory.Instance, Logging.Logger.Instance);
            var resource = "https://inbox.test/" + Guid.NewGuid();

            var first = await tokens.GetTokenAsync(resource, "123456", "pw");
            var again = await tokens.GetTokenAsync(resource, "123456", "pw");
            SystemTime.Now = () => DateTime.Now.AddHours(1);
            var afterExpiry = await tokens.GetTokenAsync(resource, "123456", "pw");

            Assert.Equal("token1", first.Token);
            Assert.Equal("token1", again.Token);
            Assert.Equal("token2", afterExpiry.Token);
            Assert.Equal(2, server.Requests);
            Assert.Contains("username=123456%40members.example", server.LastBody);
        }

        [Fact]
        public async Task A_service_that_gets_401_signs_in_again_and_retries()
        {
            var server = new Handler(n => n == 1 ? Json(HttpStatusCode.Unauthorized, "{}") : Json(HttpStatusCode.OK, "{\"FirstName\":\"Pat\"}"));
            HttpClientFactory.Init(server);
            var services = new SignInCountingServices();

            var result = await services.GetDynamicItemAsync(ServiceResult.DynamicEnum.UserInfo, CancellationToken.None);

            Assert.True(result.Result, result.ValidationErrors);
            Assert.Equal("{\"FirstName\":\"Pat\"}", result.JsonResponse);
            Assert.Equal(2, server.Requests);
            Assert.Equal(2, services.SignIns);
        }

        /// <summary>The member-site sign-in, counted instead of made.</summary>
        class SignInCountingServices : DynamicServices
        {
            public int SignIns;

            protected override Task<bool> EnsureDalvinorAuthenticationAsync()
            {
                SignIns++;
                return Task.FromResult(true);
            }
        }

        static HttpResponseMessage Json(HttpStatusCode status, string json) =>
            new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

        class Handler : HttpMessageHandler, INativeHttpMessageHandlerFactory
        {
            readonly Func<int, HttpResponseMessage> _answer;

            public Handler(Func<int, HttpResponseMessage> answer) => _answer = answer;

            public int Requests { get; private set; }
            public string LastBody { get; private set; }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                LastBody = request.Content == null ? null : await request.Content.ReadAsStringAsync();
                return _answer(++Requests);
            }

            public HttpMessageHandler CreateNativeHandler(CookieContainer cookieContainer) => new Relay(this);
            public HttpMessageHandler CreateNativeHandler() => new Relay(this);
        }

        /// <summary>Each client disposes its handler; this keeps the test's handler alive.</summary>
        class Relay : DelegatingHandler
        {
            public Relay(HttpMessageHandler inner) : base(inner) { }
            protected override void Dispose(bool disposing) { }
        }
    }
}

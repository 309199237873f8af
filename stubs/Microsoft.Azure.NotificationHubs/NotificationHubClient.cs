// Stand-in for Microsoft.Azure.NotificationHubs (NotificationHubClient): asks the stand-in server
// (setting DALVINOR_SERVER_URL, default http://127.0.0.1:5080) whether a registration exists:
// GET {server}/registrations/{registrationId} answers 200 when it does and 404 when it does not.
// The connection string and hub name are not used.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Azure.NotificationHubs
{
    public class NotificationHubClient
    {
        static readonly HttpClient Http = new HttpClient();

        NotificationHubClient() { }

        public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath)
        {
            return new NotificationHubClient();
        }

        public async Task<bool> RegistrationExistsAsync(string registrationId)
        {
            var server = Environment.GetEnvironmentVariable("DALVINOR_SERVER_URL");
            if (string.IsNullOrEmpty(server))
                server = "http://127.0.0.1:5080";
            using (var response = await Http.GetAsync(server.TrimEnd('/') + "/registrations/" + Uri.EscapeDataString(registrationId)).ConfigureAwait(false))
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                    return false;
                response.EnsureSuccessStatusCode();
                return true;
            }
        }
    }
}

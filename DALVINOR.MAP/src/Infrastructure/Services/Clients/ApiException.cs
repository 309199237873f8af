using System;

namespace DALVINOR.MAP.Services.Client.Common.Swagger
{
    /// <summary>
    /// A service client's failed call: the status code and the response body.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode, string response) : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }
}

// Replacement of the project's own missing DorleVan.Utility library: IsApiException, written from its callers.
using System.Net;
using Flurl.Http;

namespace System
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// True if the exception, or one it wraps, is an HTTP call's error answer with that status.
        /// </summary>
        public static bool IsApiException(this Exception exception, HttpStatusCode statusCode) =>
            exception is FlurlHttpException { StatusCode: int status }
                ? status == (int)statusCode
                : exception?.InnerException?.IsApiException(statusCode) ?? false;
    }
}

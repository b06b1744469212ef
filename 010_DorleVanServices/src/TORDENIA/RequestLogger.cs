/*
 * Inspects outgoing HTTP requests and incoming responses. Each method fetches a named logger and
 * builds a label from the URI path and query. It walks the headers and reads the body as a string
 * when the content looks text-based. IsTextBasedContentType decides this by substring-matching the
 * Content-Type values.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Genesis.Logging;

namespace DorleVan.Services.TORDENIA
{
    public static class RequestLogger
    {
        public static async Task LogRequest(HttpRequestMessage request)
        {
            var logger = LoggerService.GetLogger("RequestLogger");
            // PathAndQuery keeps the path and query string but drops scheme and host, e.g.
            // "/api/items?id=3".
            var content = $"[{request.RequestUri.PathAndQuery} -  Request]";

            foreach (var header in request.Headers)
            {
            }

            if (request.Content != null)
            {
                foreach (var header in request.Content.Headers)
                {
                }

                // StringContent always qualifies. Otherwise both header collections are checked,
                // because Content-Type normally sits on the content headers rather than the
                // request headers.
                if (request.Content is StringContent || IsTextBasedContentType(request.Headers) || IsTextBasedContentType(request.Content.Headers))
                {
                    await request.Content.ReadAsStringAsync();
                }
            }
        }

        private static bool IsTextBasedContentType(HttpHeaders headers)
        {
            var textTypes = new[]
              {
                  "html",
                  "text",
                  "xml",
                  "json",
                  "txt",
                  "x-www-form-urlencoded"
              };

            // A collection without Content-Type is treated as not text.
            if (!headers.TryGetValues("Content-Type", out var contentTypes))
            {
                return false;
            }

            // Multiple values are joined, and lowercasing makes the match case-insensitive:
            // "Application/JSON; charset=utf-8" contains "json", so the result is true.
            var header = string.Join(" ", contentTypes).ToLowerInvariant();

            return textTypes.Any(t => header.Contains(t));
        }

        public static async Task LogResponse(HttpRequestMessage request, HttpResponseMessage response)
        {
            var logger = LoggerService.GetLogger("RequestLogger");
            var content = $"[{request.RequestUri.PathAndQuery} - Response]";
            // A null response, or one without content, is skipped entirely, including its headers.
            if (response?.Content != null)
            {
                foreach (var header in response?.Headers)
                {
                }

                foreach (var header in response.Content.Headers)
                {
                }

                // The same text rule as for requests decides whether the response body is read.
                if (response.Content is StringContent || IsTextBasedContentType(response.Headers) || IsTextBasedContentType(response.Content.Headers))
                {
                    await response.Content.ReadAsStringAsync();
                }
            }
        }
    }
}

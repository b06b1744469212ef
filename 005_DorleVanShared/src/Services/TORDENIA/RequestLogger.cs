/*
 * Writes HTTP requests and responses to a debug logger in a raw-HTTP-like layout. Each line
 * carries a prefix of the path and query plus a Request or Response tag, and the output is framed
 * by start and end markers. Values of the Authorization and cookie headers are masked. Bodies are
 * read as strings and cut to 256 characters only when the content looks textual. Both methods need
 * a non-null RequestUri, because the ! operators only silence compiler warnings.
 */
using System.Net.Http.Headers;
using Genesis.Logging;

namespace DorleVan.Shared.Services.TORDENIA;

public static class RequestLogger
{
    private static readonly string[] SensitiveHeaders = { "Authorization", "Proxy-Authorization", "Cookie", "Set-Cookie" };

    public static async Task LogRequest(HttpRequestMessage request)
    {
        var logger = Genesis.Logging.LoggerService.GetLogger("RequestLogger");
        var prefix = $"[{request!.RequestUri!.PathAndQuery} -  Request]";
        logger.Debug(prefix + "========Request Start==========");

        logger.Debug($"{prefix} {request.Method + " " + request.RequestUri!.PathAndQuery + " " + request.RequestUri.Scheme + "/" + request.Version}");
        logger.Debug($"{prefix} Host: {request.RequestUri.Scheme + "://" + request.RequestUri.Host}");

        // Only request.Headers go through FormatHeaderValue. Content headers below are written
        // unmasked.
        foreach (var header in request.Headers)
            logger.Debug($"{prefix} {header.Key}: {FormatHeaderValue(header)}");

        if (request.Content != null)
        {
            foreach (var header in request.Content.Headers)
                logger.Debug($"{prefix} {header.Key}: {string.Join(", ", header.Value)}");

            logger.Debug(prefix + " Content:");
            // A body is read only if it is StringContent or a Content-Type marks it as text, so
            // binary bodies are never decoded.
            if (request.Content is StringContent || IsTextBasedContentType(request.Headers) || IsTextBasedContentType(request.Content.Headers))
            {
                var result = await request.Content.ReadAsStringAsync();

                // Take(256) counts characters, not bytes. The "..." is appended even when the body
                // is shorter.
                logger.Debug(prefix + " " + string.Join("", result.Take(256)) + "...");
            }
        }

        logger.Debug(prefix + "==========Request End==========");
    }

    private static bool IsTextBasedContentType(HttpHeaders headers)
    {
        var textBasedContentTypes = new[] { "html", "text", "xml", "json", "txt", "x-www-form-urlencoded" };

        // A missing Content-Type means not text.
        if (!headers.TryGetValues("Content-Type", out var values)) return false;
        var header = string.Join(" ", values).ToLowerInvariant();

        // The check is a substring match, so "application/json; charset=utf-8" matches "json",
        // while "image/png" matches nothing.
        return textBasedContentTypes.Any(t => header.Contains(t));
    }

    private static string FormatHeaderValue(KeyValuePair<string, IEnumerable<string>> header)
    {
        // Header names are compared case-insensitively, so "cookie" is masked as well.
        return SensitiveHeaders.Contains(header.Key, StringComparer.OrdinalIgnoreCase)
            ? "***"
            : string.Join(", ", header.Value);
    }

    public static async Task LogResponse(HttpRequestMessage request, HttpResponseMessage response)
    {
        var logger = Genesis.Logging.LoggerService.GetLogger("RequestLogger");
        var prefix = $"[{request!.RequestUri!.PathAndQuery} - Response]";
        logger.Debug(prefix + "=========Response Start=========");

        // With a null response or null content, only the start and end markers are written. The
        // status line and headers are skipped as well.
        if (response?.Content != null)
        {
            logger.Debug($"{prefix} {request.RequestUri.Scheme.ToUpper()}/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}");

            foreach (var header in response?.Headers!)
                logger.Debug($"{prefix} {header.Key}: {FormatHeaderValue(header)}");

            foreach (var header in response.Content.Headers)
                logger.Debug($"{prefix} {header.Key}: {string.Join(", ", header.Value)}");

            logger.Debug(prefix + " Content:");
            // The same text check as for requests decides whether the response body is read.
            if (response.Content is StringContent || IsTextBasedContentType(response.Headers) || IsTextBasedContentType(response.Content.Headers))
            {
                var result = await response.Content.ReadAsStringAsync();

                logger.Debug(prefix + " " + string.Join("", result.Take(256)) + "...");
            }
        }

        logger.Debug(prefix + "==========Response End==========");
    }
}

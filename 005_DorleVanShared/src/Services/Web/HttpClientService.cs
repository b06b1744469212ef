/*
 * Wraps one HttpClient per instance to download a URL as raw bytes.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using ModernHttpClient;

namespace DorleVan.Shared.Services.Web
{
    public class HttpClientService : IHttpClientService
    {
        private readonly HttpClient _httpClient;

        public HttpClientService()
        {
            // On iOS the client uses the native message handler from ModernHttpClient, and other
            // platforms use the default handler.
            _httpClient = DeviceInfo.Platform == DevicePlatform.iOS ? new HttpClient(new NativeMessageHandler()) : new HttpClient();
        }

        public async Task<byte[]> GetBytesAsync(string url, CancellationToken cancellationToken)
        {
            // Non-success status codes raise an HttpRequestException instead of returning the error body.
            using var response = await _httpClient.GetAsync(url, cancellationToken);
            response.EnsureSuccessStatusCode();
            // The response is disposed when the method returns, after its body has been read.
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}

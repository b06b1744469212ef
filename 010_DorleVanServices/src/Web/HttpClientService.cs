/*
 * Downloads a URL's body as a byte array through one HttpClient kept for the life of the service.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using Genesis.Logging;
using ModernHttpClient;
using DorleVan.Contracts.Services.Web;
using DorleVan.Utility;
using Splat;
using Xamarin.Essentials;

namespace DorleVan.Services.Web
{
    public class HttpClientService : IHttpClientService
    {
        /// <summary>
        /// One client is reused for every request. On iOS it is built on NativeMessageHandler, and
        /// on other platforms it uses the default handler.
        /// </summary>
        private readonly HttpClient _httpClient;

        //https://docs.microsoft.com/en-us/xamarin/cross-platform/app-fundamentals/networking-resources
        public HttpClientService() =>
            _httpClient = DeviceInfo.Platform == DevicePlatform.iOS ? new HttpClient(new NativeMessageHandler()) : new HttpClient();

        /// <summary>
        /// Reads the whole body into memory. The using declaration disposes of the response once
        /// its bytes have been read.
        /// </summary>
        public async Task<byte[]> GetBytesAsync(string url, CancellationToken cancellationToken)
        {
            using var response = await _httpClient.GetAsync(url, cancellationToken);
            return await response.Content.ReadAsByteArrayAsync();
        }

    }
}

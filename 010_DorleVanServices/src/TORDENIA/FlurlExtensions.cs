/*
 * Adds GET, POST, PATCH and DELETE helpers for Flurl requests that read the response body as JSON
 * into the requested type. Any status code of 300 or above is treated as a failure and raised as a
 * FlurlHttpException. That exception is built from the request and the response, so callers can
 * inspect the status and the response message.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http;

namespace DorleVan.Services.TORDENIA
{
    public static class FlurlExtensions
    {
        public static async Task<T> GetAndReceiveAsync<T>(this IFlurlRequest request, CancellationToken cancellationToken)
        {
            var response = await request.GetAsync(cancellationToken);
            // Codes below 300 are deserialized. Redirect-range codes such as 304 throw in the same
            // way as 404 or 500.
            return response.StatusCode >= 300 ?
                ThrowException<T>(request, response) :
                await response.GetJsonAsync<T>();
        }

        private static T ThrowException<T>(IFlurlRequest request, IFlurlResponse response)
        {
            // Declared as returning T only so that it fits inside the conditional expressions; it
            // always throws. A new HttpRequestMessage is built from the request's verb and URL to
            // fill in the call.
            throw new FlurlHttpException(new FlurlCall{
                Request = request,
                HttpRequestMessage = new HttpRequestMessage(request.Verb, request.Url),
                HttpResponseMessage = response.ResponseMessage,
                Response = response
            });
        }

        public static async Task<TResult> PostAndReceiveAsync<TBody, TResult>(this IFlurlRequest request, TBody body, CancellationToken cancellationToken)
        {
            var response = await request.PostJsonAsync(body, cancellationToken);
            // Follows the same status rule as the GET helper: the request body is sent as JSON,
            // and the response is deserialized only when the status is below 300.
            return response.StatusCode >= 300
                ? ThrowException<TResult>(request, response)
                : await response.GetJsonAsync<TResult>();
        }
        
        public static async Task<TResult> PatchAndReceiveAsync<TBody, TResult>(this IFlurlRequest request, TBody body, CancellationToken cancellationToken)
        {
            var response = await request.PatchJsonAsync(body, cancellationToken);
            return response.StatusCode >= 300
                ? ThrowException<TResult>(request, response)
                : await response.GetJsonAsync<TResult>();
        }

        public static async Task<TResult> DeleteAndReceiveAsync<TResult>(this IFlurlRequest request, CancellationToken cancellationToken)
        {
            var response = await request.DeleteAsync(cancellationToken);
            // Even a DELETE must return a JSON body on success, because the response is always
            // read into TResult.
            return response.StatusCode >= 300
                ? ThrowException<TResult>(request, response)
                : await response.GetJsonAsync<TResult>();
        }
    }
}

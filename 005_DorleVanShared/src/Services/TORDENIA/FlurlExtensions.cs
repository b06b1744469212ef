/*
 * Extension methods that send a Flurl request and read the JSON response as the asked-for type.
 * Any status of 300 or more becomes a FlurlHttpException. Every verb method has the same shape:
 * send with the caller's cancellation token, check the status, then either throw through
 * ThrowException or deserialize the body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http;

namespace DorleVan.Shared.Services.TORDENIA
{
    public static class FlurlExtensions
    {
        public static async Task<T> GetAndReceiveAsync<T>(this IFlurlRequest request, CancellationToken cancellationToken)
        {
            var response = await request.GetAsync(cancellationToken);

            // The bound is 300, so redirects throw as well as errors: a 304 Not Modified reply
            // raises an exception instead of returning a body.
            return response.StatusCode >= 300
                ? ThrowException<T>(request, response)
                : await response.GetJsonAsync<T>();
        }

        /// <summary>
        /// Generic in T only so it can sit in the conditional expression; it always throws. The
        /// exception's call carries a request message built from the request's verb and URL, plus
        /// the received response.
        /// </summary>
        private static T ThrowException<T>(IFlurlRequest request, IFlurlResponse response)
        {
            throw new FlurlHttpException(new FlurlCall
            {
                Request = request,
                HttpRequestMessage = new HttpRequestMessage(request.Verb, request.Url),
                HttpResponseMessage = response.ResponseMessage,
                Response = response,
            });
        }


        public static async Task<TResult> PostAndReceiveAsync<TBody, TResult>(this IFlurlRequest request, TBody body, CancellationToken cancellationToken)
        {
            // The body is sent serialized as JSON, and the status check matches the GET method.
            var response = await request.PostJsonAsync(body, cancellationToken);

            return response.StatusCode >= 300
                ? ThrowException<TResult>(request, response)
                : await response.GetJsonAsync<TResult>();
        }

        /// <summary>
        /// Same failure rule as GetAndReceiveAsync, for DELETE.
        /// </summary>
        public static async Task<TResult> DeleteAndReceiveAsync<TResult>(this IFlurlRequest request, CancellationToken cancellationToken)
        {
            var response = await request.DeleteAsync(cancellationToken);

            return response.StatusCode >= 300
                ? ThrowException<TResult>(request, response)
                : await response.GetJsonAsync<TResult>();
        }

        public static async Task<TResult> PatchAndReceiveAsync<TBody, TResult>(this IFlurlRequest request, TBody body, CancellationToken cancellationToken)
        {
            // PATCH counterpart of the POST method, with the same JSON body and status rule.
            var response = await request.PatchJsonAsync(body, cancellationToken);

            return response.StatusCode >= 300
                ? ThrowException<TResult>(request, response)
                : await response.GetJsonAsync<TResult>();
        }
    }
}

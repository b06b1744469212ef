/*
 * Wraps one HTTP send with optional async hooks that run before and after it. Execute awaits the
 * before hook with the request, then the send function, then the after hook with both the request
 * and the response, and returns the response. Sending is done by a separate function, so the hooks
 * can inspect the message but do not send it. If the send throws, the after hook does not run.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DorleVan.Shared.Services.TORDENIA
{
    public class ObservableRequest
    {
        private readonly HttpRequestMessage _request;
        private readonly Func<HttpRequestMessage, Task> _beforeRequestFunc;
        private readonly Func<HttpRequestMessage, HttpResponseMessage, Task>  _afterRequestFunc;
        private readonly Func<Task<HttpResponseMessage>> _sendRequestFunc;

        public ObservableRequest(HttpRequestMessage request, Func<HttpRequestMessage, Task> beforeRequestFunc, Func<HttpRequestMessage, HttpResponseMessage, Task>  afterRequestFunc, Func<Task<HttpResponseMessage>> sendRequestFunc)
        {
            _request = request;
            _beforeRequestFunc = beforeRequestFunc;
            _afterRequestFunc = afterRequestFunc;
            _sendRequestFunc = sendRequestFunc;
        }

        public async Task<HttpResponseMessage> Execute()
        {
            await InvokeBeforeRequestFunc(_request);
            // ConfigureAwait(false) means the after hook may run on a thread-pool thread instead
            // of the caller's context.
            var response = await _sendRequestFunc().ConfigureAwait(false);
            await InvokeAfterRequestFunc(_request, response);
            return response;
        }

        /// <summary>
        /// A null hook is skipped, so either hook can be left out.
        /// </summary>
        private async Task InvokeBeforeRequestFunc(HttpRequestMessage request)
        {
            if (_beforeRequestFunc != null)
            {
                await _beforeRequestFunc(request);
            }
        }

        private async Task InvokeAfterRequestFunc(HttpRequestMessage request, HttpResponseMessage response)
        {
            if (_afterRequestFunc != null)
            {
                await _afterRequestFunc(request, response);
            }
        }
    }
}

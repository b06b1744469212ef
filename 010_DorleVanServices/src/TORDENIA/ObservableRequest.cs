/*
 * Runs one HTTP send between two optional async hooks. First the before hook receives the stored
 * request, then the send function runs, then the after hook receives the request and the response.
 * Execute returns that response. The send function is a separate delegate, so the hooks only
 * affect what is sent if that delegate sends this same message object.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DorleVan.Services.TORDENIA
{
    public class ObservableRequest
    {
        private readonly HttpRequestMessage _request;
        private readonly Func<HttpRequestMessage, Task> _beforeRequestFunc;
        private readonly Func<HttpRequestMessage, HttpResponseMessage, Task> _afterRequestFunc;
        private readonly Func<Task<HttpResponseMessage>> _sendRequestFunc;

        public ObservableRequest(
            HttpRequestMessage request,
            Func<HttpRequestMessage, Task> beforeRequestFunc,
            Func<HttpRequestMessage, HttpResponseMessage, Task> afterRequestFunc,
            Func<Task<HttpResponseMessage>> sendRequestFunc)
        {
            _request = request;
            _beforeRequestFunc = beforeRequestFunc;
            _afterRequestFunc = afterRequestFunc;
            _sendRequestFunc = sendRequestFunc;
        }

        public async Task<HttpResponseMessage> Execute()
        {
            await InvokeBeforeRequestFunc(_request);
            // Because of ConfigureAwait(false), the after hook may run off the caller's context.
            // If sending throws, the after hook is skipped and the exception reaches the caller.
            var response = await _sendRequestFunc.Invoke().ConfigureAwait(false);
            await InvokeAfterRequestFunc(_request, response);
            return response;
        }

        private async Task InvokeBeforeRequestFunc(HttpRequestMessage request)
        {
            // A null hook is simply skipped; this applies to both hooks.
            if (_beforeRequestFunc != null)
            {
                await _beforeRequestFunc.Invoke(request);
            }
        }
        
        private async Task InvokeAfterRequestFunc(HttpRequestMessage request, HttpResponseMessage response)
        {
            if (_afterRequestFunc != null)
            {
                await _afterRequestFunc.Invoke(request, response);
            }
        }
    }
}

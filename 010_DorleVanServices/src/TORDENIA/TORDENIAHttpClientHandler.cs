/*
 * Customizes outgoing HTTP calls. Before each send it resets the process-wide certificate callback
 * and adds fixed and optional headers to the request. It then passes the request, the two
 * caller-supplied callbacks and a deferred call to the base handler's send to ObservableRequest,
 * and returns the result of its Execute. All settings are fixed at construction, usually through
 * TORDENIAHttpClientHandlerBuilder, because the constructor is internal.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using DorleVan.Shared.Services.TORDENIA;

namespace DorleVan.Services.TORDENIA
{
    /// <inheritdoc />
    public sealed class TORDENIAHttpClientHandler : HttpClientHandler
    {
        private readonly string _userAgent;
        private readonly string _authToken;
        private readonly string _eTag;
        private readonly bool _isPreviewApp;
        private readonly Func<HttpRequestMessage, Task> _beforeRequestFunc;
        private readonly Func<HttpRequestMessage, HttpResponseMessage, Task> _afterRequestFunc;
        
        /// <summary>
        /// Code outside this assembly gets an instance through
        /// TORDENIAHttpClientHandlerBuilder.Build. A null or empty string argument only leaves its
        /// header out.
        /// </summary>
        internal TORDENIAHttpClientHandler(
            string userAgent,
            string authToken,
            string eTag,
            bool isPreviewApp,
            Func<HttpRequestMessage, Task> beforeRequestFunc,
            Func<HttpRequestMessage, HttpResponseMessage, Task> afterRequestFunc)
        {
            _userAgent = userAgent;
            _authToken = authToken;
            _eTag = eTag;
            _isPreviewApp = isPreviewApp;
            _beforeRequestFunc = beforeRequestFunc;
            _afterRequestFunc = afterRequestFunc;
        }
        
        /// <inheritdoc />
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            DisableSSLCertificateValidation();

            AddRequestHeaders(request);

            // The base send is wrapped in a lambda instead of being awaited here, so the network
            // call does not start until ObservableRequest invokes it.
            return await new ObservableRequest(request, _beforeRequestFunc, _afterRequestFunc, () => base.SendAsync(request, cancellationToken)).Execute();
        }

        private static void DisableSSLCertificateValidation()
        {
            // This is a static, process-wide setting, so every send overwrites it for all
            // connections. The callback accepts a certificate only when the reported
            // SslPolicyErrors value is None.
            ServicePointManager.ServerCertificateValidationCallback = (object _, X509Certificate __, X509Chain ___, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }

        private void AddRequestHeaders(HttpRequestMessage request)
        {
            request.Headers.Add("Accept", "application/json");
            // bool.ToString sends the value as "True" or "False".
            request.Headers.Add("X-PreviewApp", _isPreviewApp.ToString());
            
            if (!string.IsNullOrEmpty(_userAgent))
                request.Headers.Add("User-Agent", _userAgent);

            // A token "abc" produces the header "Authorization: Token abc".
            if (!string.IsNullOrEmpty(_authToken))
                request.Headers.Add("Authorization", $"Token {_authToken}");

            if (!string.IsNullOrEmpty(_eTag))
                request.Headers.Add("If-None-Match", _eTag);
        }
    }
}

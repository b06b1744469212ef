/*
 * Fluent builder for TORDENIAHttpClientHandler. Each With method stores one setting and returns
 * the same builder, so calls can be chained, and Build passes the stored values to the handler's
 * internal constructor. Settings that are never set keep their defaults: null for the strings and
 * callbacks, and false for the preview flag. A repeated call overwrites the earlier value.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DorleVan.Services.TORDENIA
{
    public sealed class TORDENIAHttpClientHandlerBuilder
    {
        private string _userAgent;
        private string _authToken;
        private string _eTag;
        private bool _isPreviewApp;
        private Func<HttpRequestMessage, Task> _beforeRequestFunc;
        private Func<HttpRequestMessage, HttpResponseMessage, Task> _afterRequestFunc;

        public TORDENIAHttpClientHandlerBuilder WithUserAgent(string userAgent) 
            { _userAgent = userAgent; return this; }

        public TORDENIAHttpClientHandlerBuilder WithAuthToken(string authToken)
            { _authToken = authToken; return this; }

        public TORDENIAHttpClientHandlerBuilder WithETag(string eTag)
            { _eTag = eTag; return this; }

        public TORDENIAHttpClientHandlerBuilder WithIsPreviewApp(bool isPreviewApp)
            { _isPreviewApp = isPreviewApp; return this; }

        public TORDENIAHttpClientHandlerBuilder WithBeforeRequestFunc(Func<HttpRequestMessage, Task> beforeRequestFunc)
            { _beforeRequestFunc = beforeRequestFunc; return this; }

        public TORDENIAHttpClientHandlerBuilder WithAfterRequestFunc(Func<HttpRequestMessage, HttpResponseMessage, Task> afterRequestFunc)
            { _afterRequestFunc = afterRequestFunc; return this; }

        /// <summary>
        /// Each call creates a new handler from the current values, so the builder can be changed
        /// and used again.
        /// </summary>
        public TORDENIAHttpClientHandler Build() 
            => new TORDENIAHttpClientHandler(_userAgent, _authToken, _eTag, _isPreviewApp, _beforeRequestFunc, _afterRequestFunc);
    }
}

using System;
using System.Net.Http;
using System.Threading.Tasks;
using DorleVan.Utility.Builders;

namespace DorleVan.Services.TORDENIA
{
    /// <summary>
    /// Every setting is optional. Unset strings stay null, and their headers are then omitted. The
    /// preview flag defaults to false, and unset hooks stay null.
    /// </summary>
    public sealed class TORDENIAHttpClientHandlerBuilder : IBuilder
    {
        private string _userAgent;
        private string _authToken;
        private string _eTag;
        private bool _isPreviewApp;
        private Func<HttpRequestMessage, Task> _beforeRequestFunc;
        private Func<HttpRequestMessage, HttpResponseMessage, Task> _afterRequestFunc;

        public TORDENIAHttpClientHandlerBuilder WithUserAgent(string userAgent) 
            => this.With(ref _userAgent, userAgent);

        public TORDENIAHttpClientHandlerBuilder WithAuthToken(string authToken)
            => this.With(ref _authToken, authToken);

        public TORDENIAHttpClientHandlerBuilder WithETag(string eTag)
            => this.With(ref _eTag, eTag);

        public TORDENIAHttpClientHandlerBuilder WithIsPreviewApp(bool isPreviewApp)
            => this.With(ref _isPreviewApp, isPreviewApp);

        public TORDENIAHttpClientHandlerBuilder WithBeforeRequestFunc(Func<HttpRequestMessage, Task> beforeRequestFunc)
            => this.With(ref _beforeRequestFunc, beforeRequestFunc);

        public TORDENIAHttpClientHandlerBuilder WithAfterRequestFunc(Func<HttpRequestMessage, HttpResponseMessage, Task> afterRequestFunc)
            => this.With(ref _afterRequestFunc, afterRequestFunc);

        /// <summary>
        /// Each call creates a new handler from the builder's current values, so one builder can
        /// produce several handlers.
        /// </summary>
        public TORDENIAHttpClientHandler Build() 
            => new TORDENIAHttpClientHandler(_userAgent, _authToken, _eTag, _isPreviewApp, _beforeRequestFunc, _afterRequestFunc);
    }
}

using System;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Articles;

namespace DorleVan.Shared.ViewModels
{
    public interface IArticleViewModel : IWebTextViewModel
    {
        bool IsPreview { get; }

        bool IsTextSelectable { get; }

        bool IsDarkModeEnabled { get; }

        Article? Article { get; }

        /// <summary>
        /// The function receives the requested URL and the referring page's URL and returns
        /// whether to intercept.
        /// </summary>
        Func<(string Url, string Html), bool> ShouldInterceptUrlFunc { get; }

        /// <summary>
        /// Stream elements may be null.
        /// </summary>
        IObservable<UrlInterception?> UrlInterceptions { set; }
    }
}

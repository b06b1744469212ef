/*
 * Contract for fetching content items from a cover or a contents URL, and for reading them back by
 * edition token as a list or a container.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Models.Contents;
using DorleVan.Models.Covers;

namespace DorleVan.Contracts.Repositories
{
    public interface IContentsRepository : IDisposable
    {
        IObservable<Unit> FetchContentItems(Cover cover);
        IObservable<Unit> FetchContentItems(string contentsUrl);
        IObservable<IList<ContentItem>> GetContentItems(string editionToken);
        IObservable<ContentsContainer> GetContentsContainer(string editionToken);
    }
}

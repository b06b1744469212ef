/*
 * Declares a disposable contract that emits the topic list as an observable and deletes all topics
 * synchronously.
 */
using System;
using System.Collections.Generic;
using DorleVan.Models.Categories.Topics;

namespace DorleVan.Contracts.Repositories
{
    public interface ITopicsRepository : IDisposable
    {
        IObservable<IList<Topic>> GetTopics();

        void DeleteAllTopics();
    }
}

/*
 * Declares a disposable contract for the current user: creating, registering, logging in and out,
 * recovering as anonymous, and reading the auth token, public id and anonymity as observables.
 */
using System;
using System.Reactive;
using DorleVan.Models.Users;

namespace DorleVan.Contracts.Repositories
{
    public interface IUsersRepository : IDisposable
    {
        IObservable<Unit> CreateAnonymousOrUpdateCurrentUser();

        IObservable<Unit> UpdateCurrentUser();

        IObservable<Unit> RecoverWithAnonymousUser();

        IObservable<Unit> RegisterUser(User user);

        IObservable<Unit> LoginUser(User user);

        IObservable<Unit> LogoutUser();

        IObservable<Unit> PersistAuthToken(string authToken);

        IObservable<string> GetCurrentAuthToken();

        IObservable<string> GetCurrentPublicUserId();

        IObservable<bool> IsCurrentUserAnonymous();

        /// <summary>
        /// A synchronous bool, unlike the other queries.
        /// </summary>
        bool HasUsers();
    }
}

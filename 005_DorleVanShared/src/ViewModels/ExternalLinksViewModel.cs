/*
 * Loads the external links of one category from the repository and shows them as a list that can
 * be opened in the in-app browser. The constructor resolves the services and creates the load
 * command. OnStart binds ExternalLinks to the command's results, binds a progress flag that starts
 * true and turns false on the first non-null list, and then runs the command once. A load error
 * shows an error snackbar and is caught and logged.
 */
using Splat;

namespace DorleVan.Shared.ViewModels
{
    using DorleVan.Shared.Models;
    using DorleVan.Shared.Services.Navigation;
    using DorleVan.Shared.Services.Scheduler;
    using DorleVan.Shared.Services.UserInteraction;
    using DorleVan.Shared.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Repositories;

    using System.Reactive.Concurrency;

    public sealed class ExternalLinksViewModel : ViewModelBase, IExternalLinksViewModel
    {
        #region Fields

        private readonly string _externalLinksCategory;
        #endregion


        #region Services

        private readonly INavigationService _navigationService;

        private readonly IUserInteractionService _userInteractionService;

        private readonly IExternalLinksRepository _externalLinksRepository;

        private readonly IScheduler _mainScheduler;

        #endregion


        #region Commands

        private ReactiveCommandBase<Unit, IList<ExternalLink>> _loadExternalLinks;

        #endregion


        #region Initialization

        public ExternalLinksViewModel(
            string externalLinksCategory,
            INavigationService navigationService = null,
            IUserInteractionService userInteractionService = null,
            IExternalLinksRepository externalLinksRepository = null,
            IScheduler mainScheduler = null,
            IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            // The category is kept as given and passed to every repository call.
            _externalLinksCategory = externalLinksCategory;
            _navigationService = navigationService ?? Splat.Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Splat.Locator.Current.GetService<IUserInteractionService>();
            _externalLinksRepository = externalLinksRepository ?? Splat.Locator.Current.GetService<IExternalLinksRepository>();
            // Without an explicit scheduler, the main scheduler from the scheduler service is used
            // for the command output and for the progress flag.
            _mainScheduler = mainScheduler ?? Splat.Locator.Current.GetService<ISchedulerService>().MainScheduler;

            // The command is created in the constructor, so it already exists when OnStart binds
            // the properties to it.
            InitCommands();
            Initialize();
        }


        private void InitCommands()
        {
            // DoOnError shows the error snackbar, and CatchAndLogException then handles the error;
            // results are delivered on the main scheduler.
            _loadExternalLinks = ReactiveCommand.CreateFromObservable(
                () => _externalLinksRepository.GetExternalLinks(_externalLinksCategory)
                    .DoOnError(
                        e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_load_external_links, e))
                    .CatchAndLogException(),
                outputScheduler: _mainScheduler);
        }


        protected override void OnStart(
            CompositeDisposable disposables)
        {
            // The properties subscribe before the command runs, so its result reaches
            // ExternalLinks.
            InitProperties(disposables);
            LoadExternalLinks(disposables);
        }


        private void InitProperties(
            CompositeDisposable disposables)
        {
            InitExternalLinksProperty(disposables);
            InitShowProgressIndicatorProperty(disposables);
        }


        private void InitExternalLinksProperty(
            CompositeDisposable disposables)
        {
            this
                .WhenAnyObservable(x => x._loadExternalLinks)
                .ToPropertyEx(this, x => x.ExternalLinks)
                .DisposeWith(disposables);
        }


        private void InitShowProgressIndicatorProperty(
            CompositeDisposable disposables)
        {
            // FirstAsync takes only the first non-null list, so the flag turns false once and a
            // later reload never sets it back to true. The initial value true shows the indicator
            // from the start, and deferSubscription false subscribes at once.
            this
                .WhenAnyValue(x => x.ExternalLinks)
                .WhereNotNull()
                .FirstAsync()
                .ToFalse()
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.ShowProgressIndicator, true, false)
                .DisposeWith(disposables);
        }


        private void LoadExternalLinks(
            CompositeDisposable disposables)
        {
            _loadExternalLinks
                .Execute()
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        #endregion

        #region Main Functions

        public IDisposable OpenExternalLink(ExternalLink externalLink)
        {
            // Only the link's Url is used, and the disposable comes straight from the navigation
            // service.
            return _navigationService.NavigateToInternalBrowser(externalLink.Url);
        }

        #endregion

        #region Properties

        [ObservableAsProperty]
        public bool ShowProgressIndicator { get; }


        [ObservableAsProperty]
        public IList<ExternalLink> ExternalLinks { get; }

        #endregion
    }
}

/*
 * Loads the external links of one category, shows them as ExternalLinks and opens a chosen link in
 * the in-app browser. The load command is built in the constructor. On start, the properties are
 * bound to its results and then the command is executed once. ShowProgressIndicator starts true
 * and turns false when the first link list arrives.
 */
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DorleVan.ViewModels
{
	public sealed class ExternalLinksViewModel : ViewModelBase, IExternalLinksViewModel
	{
		readonly string _externalLinksCategory;
		readonly INavigationService _navigationService;
		readonly IUserInteractionService _userInteractionService;
		readonly IExternalLinksRepository _externalLinksRepository;
		readonly IScheduler _mainScheduler;

		ReactiveCommandBase<Unit, IList<ExternalLink>> _loadExternalLinks;

		public ExternalLinksViewModel(
			string externalLinksCategory,
			INavigationService? navigationService = null,
			IUserInteractionService? userInteractionService = null,
			IExternalLinksRepository? externalLinksRepository = null,
			IScheduler? mainScheduler = null,
			IScheduler? bindingScheduler = null) : base(bindingScheduler)
		{
			// The category is fixed for the life of this instance and is passed to the repository
			// on every load.
			_externalLinksCategory = externalLinksCategory;
			_navigationService = navigationService ?? Splat.Locator.Current.GetService<INavigationService>();
			_userInteractionService = userInteractionService ?? Splat.Locator.Current.GetService<IUserInteractionService>();
			_externalLinksRepository = externalLinksRepository ?? Splat.Locator.Current.GetService<IExternalLinksRepository>();
			_mainScheduler = mainScheduler ?? Splat.Locator.Current.GetService<ISchedulerService>().MainScheduler;

			// The command is created here so that OnStart can bind to it.
			InitCommands();
			Initialize();
		}

		void InitCommands()
		{
			// A load error is shown to the user as an error snackbar with a localized message and
			// then passed to CatchAndLogException. Results are delivered on the main scheduler.
			_loadExternalLinks = ReactiveCommand.CreateFromObservable(() => _externalLinksRepository
				.GetExternalLinks(_externalLinksCategory)
				.DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_load_external_links, e))
				.CatchAndLogException(), outputScheduler: _mainScheduler);
		}

		protected override void OnStart(CompositeDisposable disposables)
		{
			InitProperties(disposables);
			LoadExternalLinks(disposables);
		}

		void InitProperties(CompositeDisposable disposables)
		{
			InitExternalLinksProperty(disposables);
			InitShowProgressIndicatorProperty(disposables);
		}

		void InitExternalLinksProperty(CompositeDisposable disposables)
		{
			this.WhenAnyObservable(x => x._loadExternalLinks)
				.ToPropertyEx(this, x => x.ExternalLinks)
				.DisposeWith(disposables);
		}

		void InitShowProgressIndicatorProperty(CompositeDisposable disposables)
		{
			// FirstAsync makes this a one-way switch: the indicator goes from true to false on the
			// first non-null list and stays false after later loads. Until such a list arrives it
			// stays true.
			this
				.WhenAnyValue(x => x.ExternalLinks)
				.WhereNotNull()
				.FirstAsync()
				.ToFalse()
				.ObserveOn(_mainScheduler)
				.ToPropertyEx(this, x => x.ShowProgressIndicator, initialValue: true)
				.DisposeWith(disposables);
		}

		void LoadExternalLinks(CompositeDisposable disposables)
		{
			// This runs after the properties are bound, so ExternalLinks receives the loaded list.
			_loadExternalLinks
				.Execute()
				.SubscribeSafe()
				.DisposeWith(disposables);
		}

		public IDisposable OpenExternalLink(ExternalLink externalLink)
		{
			// The caller owns the handle returned by the navigation service.
			return _navigationService.NavigateToInternalBrowser(externalLink.Url);
		}

		[ObservableAsProperty]
		public bool ShowProgressIndicator { get; }
		[ObservableAsProperty]
		public IList<ExternalLink>? ExternalLinks { get; }
	}
}

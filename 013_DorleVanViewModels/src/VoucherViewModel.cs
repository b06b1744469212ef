/*
 * A view model for entering a voucher code, redeeming it through the voucher service, and then
 * either opening the redeemed edition in the reader or closing the view. Which of these happens
 * depends on where the view was opened from. The constructor fills in any missing services from
 * the Splat locator and creates both commands. OnStart then links the progress flag, the redeemed
 * details and automatic back navigation to those commands. The details enable the reader command,
 * and the reader command reads the cover from them.
 */
using System;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.Services.Voucher;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Analytics;
using DorleVan.Models.UserInteraction;
using DorleVan.Models.Voucher;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class VoucherViewModel : ViewModelBase, IVoucherViewModel
    {
        /// <summary>
        /// Sent with every analytics event. It is also compared against "kiosk" and "cover_detail"
        /// to choose what happens after a voucher is redeemed.
        /// </summary>
        private readonly string _openedFrom;
        private readonly IAnalyticsService _analyticsService;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IVoucherService _voucherService;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IScheduler _mainScheduler;

        /// <summary>
        /// Every dependency is optional. A null argument is resolved from Splat's Locator.Current,
        /// and bindingScheduler goes to the base class.
        /// </summary>
        public VoucherViewModel(string openedFrom,
                                IAnalyticsService analyticsService = default,
                                INavigationService navigationService = default,
                                IUserInteractionService userInteractionService = default,
                                IVoucherService voucherService = default,
                                IEditionsRepository editionsRepository = default,
                                IScheduler mainScheduler = default,
                                IScheduler bindingScheduler = default)
            : base(bindingScheduler)
        {
            _openedFrom = openedFrom;
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _voucherService = voucherService ?? Locator.Current.GetService<IVoucherService>();
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            // When no main scheduler is passed, the MainScheduler of ISchedulerService is used.
            // Both commands deliver their results on this scheduler.
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;

            InitCommands();
            Initialize();
        }

        /// <summary>
        /// The getter is private, so only this class reads the code. Each change re-evaluates
        /// whether RedeemVoucherCommand can execute.
        /// </summary>
        [Reactive] public string VoucherCode { private get; set; }
        /// <summary>
        /// Set up by OnStart through ToPropertyEx. Until then it holds false.
        /// </summary>
        [ObservableAsProperty] public bool ShowsProgressIndicator { get; }
        /// <summary>
        /// Holds null until the redeem command emits a result in a kiosk-opened view.
        /// </summary>
        [ObservableAsProperty] public VoucherDetails VoucherDetails { get; }

        public ReactiveCommandBase<Unit, VoucherDetails> RedeemVoucherCommand { get; private set; }
        public ReactiveCommandBase<Unit, Unit> NavigateToReaderCommand { get; private set; }

        private void InitCommands()
        {
            InitRedeemVoucherCommand();
            InitNavigateToReaderCommand();
        }

        private void InitRedeemVoucherCommand()
        {
            // A null or empty code disables redeeming. A code of only spaces still enables it.
            var canExecuteObservable = this.WhenAnyValue(x => x.VoucherCode)
                                           .Select(x => !string.IsNullOrEmpty(x));

            RedeemVoucherCommand = ReactiveCommand.CreateFromObservable(_ => RedeemVoucher(), canExecuteObservable,
                                                                        _mainScheduler);
        }

        /// <summary>
        /// Tracks the entry event before calling the service. It tracks the redeemed event for each
        /// emitted details value, and shows an error dialog when the call fails.
        /// </summary>
        private IObservable<VoucherDetails> RedeemVoucher()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.EnterVoucherCode(_openedFrom));

            return _voucherService
                  .RedeemVoucher(VoucherCode)
                  .Do(_ => _analyticsService.TrackEvent(AnalyticsEvents.VoucherRedeemed(_openedFrom)))
                  .DoOnError(ShowErrorToUser)
                  .CatchAndLogException();
        }

        private void ShowErrorToUser(Exception exception)
        {
            // An API 404 means the code was not found, so the user sees the code they entered. Any
            // other failure gets the generic error dialog.
            if(exception.IsApiException(HttpStatusCode.NotFound))
            {
                ShowVoucherNotFoundErrorToUser();
                return;
            }

            ShowDefaultErrorToUser(exception);
        }

        private void ShowVoucherNotFoundErrorToUser()
        {
            // The voucher_error template is filled with the voucher button text and the entered
            // code, in that order.
            var message = Localization.Translations.voucher_error.WithParams(Localization.Translations.button_text_voucher,
                                                                              VoucherCode);

            var userInfo = new UserInfoBuilder()
                          .WithMessage(message)
                          .WithDefaultButton(Localization.Translations.ok)
                          .Build();

            // The dialog task is not awaited, so the error handler returns right away.
            _userInteractionService.ShowAsDialogAsync(userInfo);
        }

        private void ShowDefaultErrorToUser(Exception exception) =>
            _userInteractionService.ShowErrorDialogAsync("Could not redeem voucher", exception);

        private void InitNavigateToReaderCommand()
        {
            // Reader navigation stays disabled until redeemed details with a non-null cover exist.
            var canExecuteObservable = this.WhenAnyValue(x => x.VoucherDetails)
                                           .Select(x => x?.Cover != null);

            NavigateToReaderCommand = ReactiveCommand.CreateFromObservable(NavigateToReader, canExecuteObservable,
                                                                           _mainScheduler);
        }

        /// <summary>
        /// Gets an authorization for the cover's URL, then opens the reader with it and initializes
        /// the page index for that edition. VoucherDetails is read again inside each callback
        /// rather than captured once. Failures show the default error dialog, and the result is
        /// reduced to a Unit signal.
        /// </summary>
        private IObservable<Unit> NavigateToReader() =>
            _editionsRepository.GetEditionAuthorization(VoucherDetails.Cover.EditionAuthorizeUrl)
                               .Do(x => _navigationService.NavigateToReader(VoucherDetails.Cover, x))
                               .Do(_ => _editionsRepository.InitializeCurrentPageIndexIfNeeded(VoucherDetails.Cover.Id))
                               .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.Translations.error_default, e))
                               .CatchAndLogException()
                               .ToSignal();

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitProperties(disposables);
            InitAutomaticBackNavigation(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitShowsProgressIndicatorProperty(disposables);
            InitVoucherDetailsProperty(disposables);
        }

        /// <summary>
        /// Both IsExecuting streams are merged, so the latest value from either one wins. For
        /// example, redeem finishing emits false and hides the indicator even while navigation is
        /// still running.
        /// </summary>
        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables) =>
            this.WhenAnyObservable(x => x.RedeemVoucherCommand.IsExecuting)
                .Merge(this.WhenAnyObservable(x => x.NavigateToReaderCommand.IsExecuting))
                .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                .DisposeWith(disposables);

        /// <summary>
        /// Each start of a redeem emits null, which clears the previous details and disables reader
        /// navigation. The redeem result then replaces the null. Both values are kept only for
        /// views opened from "kiosk", so elsewhere the property stays null.
        /// </summary>
        private void InitVoucherDetailsProperty(CompositeDisposable disposables) =>
            this.WhenAnyObservable(x => x.RedeemVoucherCommand)
                .Merge(this.WhenAnyObservable(x => x.RedeemVoucherCommand.IsExecuting)
                           .WhereIsTrue()
                           .Select(_ => default(VoucherDetails)))
                .Where(_ => _openedFrom == "kiosk")
                .ToPropertyEx(this, x => x.VoucherDetails)
                .DisposeWith(disposables);

        /// <summary>
        /// For views opened from "cover_detail", each value the redeem command emits closes the
        /// view instead of showing details.
        /// </summary>
        private void InitAutomaticBackNavigation(CompositeDisposable disposables) =>
            this.WhenAnyObservable(x => x.RedeemVoucherCommand)
                .Where(_ => _openedFrom == "cover_detail")
                .Subscribe(_ => _navigationService.DismissViewAsync())
                .DisposeWith(disposables);
    }
}

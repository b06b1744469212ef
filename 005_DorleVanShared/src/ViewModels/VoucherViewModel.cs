/*
 * A view model for redeeming a voucher code and, depending on where it was opened, either showing
 * the redeemed edition or closing itself. The redeem command sends the entered code to the voucher
 * service and records analytics before and after. Failures are turned into user dialogs. When
 * opened from "kiosk", the redeemed details feed VoucherDetails, which enables the command that
 * authorizes the edition and opens the reader. When opened from "cover_detail", each redeem result
 * dismisses the view instead.
 */
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Models.Voucher;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Services.Voucher;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DorleVan.Shared.ViewModels;

public sealed class VoucherViewModel : ViewModelBase, IVoucherViewModel
{
    /// <summary>
    /// Origin tag. It is sent with each analytics event and chooses between the "kiosk" and
    /// "cover_detail" behaviour in OnStart.
    /// </summary>
    private readonly string _openedFrom;

    private readonly IAnalyticsService _analyticsService;
    private readonly INavigationService _navigationService;
    private readonly IUserInteractionService _userInteractionService;
    private readonly IVoucherService _voucherService;
    private readonly IEditionsRepository _editionsRepository;
    private readonly IScheduler _mainScheduler;

    /// <summary>
    /// Every dependency left null is taken from Splat's Locator. The main scheduler comes from the
    /// registered ISchedulerService.
    /// </summary>
    public VoucherViewModel(
        string openedFrom,

        IAnalyticsService? analyticsService = null,
        INavigationService? navigationService = null,
        IUserInteractionService? userInteractionService = null,
        IVoucherService? voucherService = null,
        IEditionsRepository? editionsRepository = null,
        IScheduler? mainScheduler = null,
        IScheduler? bindingScheduler = null) : base(bindingScheduler)
    {
        _openedFrom = openedFrom;
        _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>()!;
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>()!;
        _voucherService = voucherService ?? Locator.Current.GetService<IVoucherService>()!;
        _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>()!;
        _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>()!.MainScheduler;

        // This runs first so both command properties replace their null! placeholders before
        // anything observes them.
        InitCommands();
        Initialize();
    }

    private void InitCommands()
    {
        InitRedeemVoucherCommand();
        InitNavigateToReaderCommand();
    }

    private void InitRedeemVoucherCommand()
    {
        // Redeeming is enabled for any non-empty code. For example, "" disables it, while " " or
        // "ABC" enable it, because IsNullOrEmpty does not trim.
        var canExecute = this.WhenAnyValue(x => x.VoucherCode)
            .Select(x => !string.IsNullOrEmpty(x));

        RedeemVoucherCommand = ReactiveCommand.CreateFromObservable<Unit, VoucherDetails>(_ => RedeemVoucher(), canExecute, _mainScheduler);
    }

    private IObservable<VoucherDetails> RedeemVoucher()
    {
        // The entry event is tracked on every attempt. The redeemed event below is tracked only
        // when the service emits a result.
        _analyticsService.TrackEvent(AnalyticsEvents.EnterVoucherCode(_openedFrom));

        return _voucherService
            .RedeemVoucher(VoucherCode!)
            .Do(_ =>
            {
                _analyticsService.TrackEvent(AnalyticsEvents.VoucherRedeemed(_openedFrom));
            })
            .DoOnError(ShowErrorToUser)
            .CatchAndLogException();
    }

    private void ShowErrorToUser(Exception exception)
    {
        // An API 404 means the code was not found and gets a translated message containing the
        // code. Any other error gets the generic dialog.
        if (exception.IsApiException(HttpStatusCode.NotFound))
        {
            ShowVoucherNotFoundErrorToUser();
        }
        else
        {
            ShowDefaultErrorToUser(exception);
        }
    }

    private void ShowVoucherNotFoundErrorToUser()
    {
        _userInteractionService.ShowAsDialogAsync(
            new UserInfoBuilder()
                .WithMessage(Translations.voucher_error.WithParams(Translations.button_text_voucher, VoucherCode))
                .WithDefaultButton(Translations.ok)
                .Build());
    }

    private void ShowDefaultErrorToUser(Exception exception)
    {
        _userInteractionService.ShowErrorDialogAsync("Could not redeem voucher", exception);
    }

    private void InitNavigateToReaderCommand()
    {
        // The reader can open only once the redeemed details carry a cover. A null VoucherDetails
        // or a null Cover keeps the command disabled.
        var canExecute = this.WhenAnyValue(x => x.VoucherDetails)
            .Select(x => x?.Cover is not null);

        NavigateToReaderCommand = ReactiveCommand.CreateFromObservable(NavigateToReader, canExecute, _mainScheduler);
    }

    private IObservable<Unit> NavigateToReader()
    {
        // The authorization fetched for the cover's URL is handed to navigation. The cover's
        // current page index is initialized only after that navigation call.
        return _editionsRepository.GetEditionAuthorization(VoucherDetails!.Cover!.EditionAuthorizeUrl)
            .Do(x => _navigationService.NavigateToReader(VoucherDetails!.Cover!, x))
            .Do(_ => _editionsRepository.InitializeCurrentPageIndexIfNeeded(VoucherDetails!.Cover!.Id))
            .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
            .CatchAndLogException()
            .ToSignal();
    }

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

    private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
    {
        // Both IsExecuting streams are merged, so the indicator follows whichever command reported
        // last.
        Observable.Merge(
                this.WhenAnyObservable(x => x.RedeemVoucherCommand.IsExecuting),
                this.WhenAnyObservable(x => x.NavigateToReaderCommand.IsExecuting)
            )
            .ToPropertyEx(this, x => x.ShowsProgressIndicator)
            .DisposeWith(disposables);
    }

    private void InitVoucherDetailsProperty(CompositeDisposable disposables)
    {
        // Redeem results reach VoucherDetails only for "kiosk". Each new execution first resets
        // the property to null, so a stale cover cannot enable navigation. With any other origin
        // the property stays null and NavigateToReaderCommand stays disabled.
        this.WhenAnyObservable(x => x.RedeemVoucherCommand)
            .Where(_ => _openedFrom == "kiosk")
            .Merge(this.WhenAnyObservable(x => x.RedeemVoucherCommand.IsExecuting)
                .WhereIsTrue().Select(_ => default(VoucherDetails)))
            .ToPropertyEx(this, x => x.VoucherDetails)
            .DisposeWith(disposables);
    }

    private void InitAutomaticBackNavigation(CompositeDisposable disposables)
    {
        // From "cover_detail", every successful redeem result closes the view instead of showing
        // details.
        this.WhenAnyObservable(x => x.RedeemVoucherCommand)
            .Where(_ => _openedFrom == "cover_detail")
            .Subscribe(_ => _navigationService.DismissViewAsync())
            .DisposeWith(disposables);
    }

    #region Properties

    [Reactive]
    public string? VoucherCode { private get; set; }
    public bool ShowsProgressIndicator { [ObservableAsProperty] get; }
    public VoucherDetails? VoucherDetails { [ObservableAsProperty] get; }

    #endregion
    
    #region Commands

    public ReactiveCommandBase<Unit, VoucherDetails> RedeemVoucherCommand { get; private set; } = null!;
    public ReactiveCommandBase<Unit, Unit> NavigateToReaderCommand { get; private set; } = null!;

    #endregion
}

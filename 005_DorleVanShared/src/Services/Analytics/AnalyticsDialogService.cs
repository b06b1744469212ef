/*
 * Decides whether to ask the user about analytics consent and, if so, runs the opt-in dialog and
 * stores the answer. The dialog is offered only when the build enables analytics and the user
 * setting still asks for it. The privacy-policy choice opens an internal browser and shows the
 * dialog again once the browser reports back. Any final answer saves the consent value and sets
 * the show-dialog setting to false.
 */
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.UserInteraction;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace DorleVan.Shared.Services.Analytics;

public class AnalyticsDialogService : IAnalyticsDialogService
{
    private readonly INavigationService _navigationService;
    private readonly IUserInteractionService _userInteractionService;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IUserSettingsRepository _userSettingsRepository;

    public AnalyticsDialogService(
        INavigationService navigationService,
        IUserInteractionService userInteractionService,
        IAppSettingsRepository appSettingsRepository,
        IUserSettingsRepository userSettingsRepository)
    {
        _navigationService = navigationService;
        _userInteractionService = userInteractionService;
        _appSettingsRepository = appSettingsRepository;
        _userSettingsRepository = userSettingsRepository;
    }

    public async Task HandleShowOptInDialogAsync()
    {
        if (await ShouldShowOptInDialogAsync())
        {
            await ShowOptInDialogAsync();
        }
    }

    /// <summary>
    /// The build-level switch is checked first, so the user setting is never read when analytics is
    /// off. FirstAsync takes only the current value of the setting; it throws if that observable
    /// completes without a value.
    /// </summary>
    private async Task<bool> ShouldShowOptInDialogAsync()
    {
        if (!_appSettingsRepository.BuildSettings.IsAnalyticsEnabled)
        {
            return false;
        }

        return await _userSettingsRepository
            .ShouldShowAnalyticsOptInDialog()
            .FirstAsync();
    }

    /// <summary>
    /// Virtual so a subclass can present the dialog differently while keeping the decision
    /// handling.
    /// </summary>
    protected virtual async Task ShowOptInDialogAsync()
    {
        var userInfo = CreateInfoDialogData();
        
        switch (await _userInteractionService.ShowAsDialogAsync(userInfo))
        {
            // NeutralReply grants consent. Any result other than NeutralReply or PositiveReply,
            // including a cancel, declines.
            case UserInteractionResult.NeutralReply:
                await HandleUserDecisionAsync(isGranted: true);
                break;
            case UserInteractionResult.PositiveReply:
                await ShowPrivacyPolicyWebViewAsync();
                // Re-entering the same method shows the dialog again with the same content, so the
                // user still has to make a choice. Each trip to the privacy policy adds another
                // nested call.
                await ShowOptInDialogAsync();
                break;
            default:
                await HandleUserDecisionAsync(isGranted: false);
                break;
        }

        UserInfo CreateInfoDialogData()
        {
            return new UserInfoBuilder()
                .WithTitle(Translations.alert_dialog_analytics_opt_in_title)
                .WithMessage(Translations.alert_dialog_analytics_opt_in_message)
                .WithDefaultButton(Translations.alert_dialog_analytics_opt_in_privacy_policy_button)
                .WithDefaultButton(Translations.alert_dialog_analytics_opt_in_positive_button)
                .WithCancelButton(Translations.alert_dialog_analytics_opt_in_negative_button)
                .Build();
        }
    }

    protected async Task HandleUserDecisionAsync(bool isGranted)
    {
        // Consent is written before the prompt flag is cleared.
        await _userSettingsRepository.SetIsAnalyticsEnabled(isGranted);
        await _userSettingsRepository.SetShouldShowAnalyticsOptInDialog(false);
    }

    private Task ShowPrivacyPolicyWebViewAsync()
    {
        // Turns the navigation callback into an awaitable task. The task completes only when the
        // browser invokes the callback, so the dialog is not shown again until then.
        var tcs = new TaskCompletionSource<Unit>();
        
        _navigationService.NavigateToInternalBrowserWithHtmlContent(Translations.alert_dialog_analytics_opt_in_privacy_policy_html, _ =>
        {
            tcs.SetResult(Unit.Default);
        });

        return tcs.Task;
    }
}

/*
 * Decides whether to ask the user for analytics consent and, if so, runs the consent dialog.
 * HandleShowOptInDialogAsync checks the build-level analytics switch first, then the user's stored
 * show-dialog flag, and shows the dialog only when both are true. The answer is written back to
 * user settings, which also clears that flag.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Localization;
using DorleVan.Models.UserInteraction;

namespace DorleVan.Services.Analytics
{
    public class AnalyticsDialogService : IAnalyticsDialogService
    {
        readonly INavigationService _navigationService;
        readonly IUserInteractionService _userInteractionService;
        readonly IAppSettingsRepository _appSettingsRepository;
        readonly IUserSettingsRepository _userSettingsRepository;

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
            var shouldShowDialog = await ShouldShowOptInDialogAsync();

            if (shouldShowDialog)
            {
                await ShowOptInDialogAsync();
            }
        }

        async Task<bool> ShouldShowOptInDialogAsync()
        {
            var isAnalyticsEnabled = _appSettingsRepository
                .BuildSettings
                .IsAnalyticsEnabled;

            // A build with analytics off never reads the user setting and never shows the dialog.
            if (!isAnalyticsEnabled)
            {
                return false;
            }

            // FirstAsync takes only the flag's current value rather than staying subscribed.
            var shouldShowOptInDialog = await _userSettingsRepository
                .ShouldShowAnalyticsOptInDialog()
                .FirstAsync();

            return shouldShowOptInDialog;
        }

        protected virtual async Task ShowOptInDialogAsync()
        {
            var userInfo = new UserInfoBuilder()
                .WithTitle(Translations.alert_dialog_analytics_opt_in_title)
                .WithMessage(Translations.alert_dialog_analytics_opt_in_message)
                .WithDefaultButton(Translations.alert_dialog_analytics_opt_in_privacy_policy_button)
                .WithDefaultButton(Translations.alert_dialog_analytics_opt_in_positive_button)
                .WithCancelButton(Translations.alert_dialog_analytics_opt_in_negative_button)
                .Build();

            // The switch reads 0 as the privacy-policy button, 1 as accept, and any other result,
            // cancel included, as refusal.
            switch (await _userInteractionService.ShowAsDialogAsync(userInfo))
            {
                case 0:
                    await ShowPrivacyPolicyWebViewAsync();
                    // After the policy page closes, the dialog is shown again by recursion, so
                    // nothing is saved until the user accepts or refuses; each policy visit adds
                    // one nested call.
                    await ShowOptInDialogAsync();
                    break;
                case 1:
                    await HandleUserDecisionAsync(true);
                    break;
                default:
                    await HandleUserDecisionAsync(false);
                    break;
            }
        }

        protected async Task HandleUserDecisionAsync(bool isGranted)
        {
            await _userSettingsRepository
                .SetIsAnalyticsEnabled(isGranted);

            // The flag is cleared only after the choice is stored, so if the first write throws
            // the flag stays set and the dialog will be offered again.
            await _userSettingsRepository
                .SetShouldShowAnalyticsOptInDialog(false);
        }

        Task ShowPrivacyPolicyWebViewAsync()
        {
            // Bridges the navigation callback into a task that completes only when the browser
            // invokes the callback and stays pending if it never does.
            var tcs = new TaskCompletionSource<Unit>();

            _navigationService.NavigateToInternalBrowserWithHtmlContent(
                Translations.alert_dialog_analytics_opt_in_privacy_policy_html,
                _ => tcs.SetResult(Unit.Default));

            return tcs.Task;
        }
    }
}

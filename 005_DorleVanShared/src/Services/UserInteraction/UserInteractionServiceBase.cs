/*
 * Base for showing dialogs, action sheets, prompts and snackbars. Subclasses supply the platform
 * dialog, action sheet and prompt, while the snackbar is built here. Each public Show method
 * starts its work on the main scheduler and returns the chosen index as a task. Confirmation and
 * error helpers build a UserInfo from the current translations, show it and map the returned index
 * to a result. Error text for HTTP failures comes from the API error body when it can be read.
 */
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using CommunityToolkit.Maui.Alerts;
using Flurl.Http;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.Storage;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.UI.Resources;
using CommunityToolkit.Maui.Core;
using System.Threading.Tasks;
using DorleVan.Utility;

namespace DorleVan.Shared.Services.UserInteraction
{
    public abstract class UserInteractionServiceBase : IUserInteractionService
    {
        /// <summary>
        /// Invoked on each use, so every message picks up the translation settings current at that
        /// moment.
        /// </summary>
        private readonly Func<TranslationSettings> _t;
        private readonly IScheduler _mainScheduler;

        protected abstract Task<int> ShowAsDialogOnPlatformAsync(UserInfo userInfo);

        protected abstract Task<int> ShowAsActionSheetOnPlatformAsync(UserInfo userInfo);

        protected abstract Task<DialogPromptResult> ShowAsPromptOnPlatformAsync(UserInfo userInfo);

        protected UserInteractionServiceBase(Func<TranslationSettings> t, IScheduler mainScheduler)
        {
            _t = t;
            _mainScheduler = mainScheduler;
        }

        /// <summary>
        /// SubscribeOn makes the platform call start on the main scheduler, and ToTask yields the
        /// index the platform returns.
        /// </summary>
        public Task<int> ShowAsDialogAsync(UserInfo userInfo)
        {
            return Observable
                .FromAsync(ct => ShowAsDialogOnPlatformAsync(userInfo))
                .SubscribeOn(_mainScheduler)
                .ToTask();
        }

        public Task<int> ShowAsSnackbarAsync(UserInfo userInfo)
        {
            return Observable
                .FromAsync(ct => ShowAsSnackbarAsync(userInfo, ct))
                .SubscribeOn(_mainScheduler)
                .ToTask();
        }

        /// <summary>
        /// Resolves to 1 when the action button is tapped. It resolves to 0 once Show has completed
        /// and a further SnackbarDuration has passed, whichever comes first.
        /// </summary>
        private async Task<int> ShowAsSnackbarAsync(UserInfo userInfo, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<int>();
            var snackbarOptions = new SnackbarOptions
            {
                BackgroundColor = ColorsDictionary.ButtonSecondaryBackground,
                TextColor = ColorsDictionary.ButtonSecondaryText,
                ActionButtonTextColor = ColorsDictionary.ButtonSecondaryText.WithAlpha(0.7f),
                CornerRadius = 0,
                Font = Microsoft.Maui.Font.SystemFontOfSize(14, FontWeight.Regular),
                ActionButtonFont = Microsoft.Maui.Font.SystemFontOfSize(14, FontWeight.Regular)
            };

            async Task<int> ShowSnackbarUntilDurationElapsedAsync()
            {
                // If there is no default button text, the action button reads "OK".
                await Snackbar.Make(
                        message: userInfo.Message,
                        action: () => tcs.TrySetResult(1),
                        actionButtonText: userInfo.DefaultButtonTexts?.FirstOrDefault() ?? "OK",
                        duration: userInfo.SnackbarDuration,
                        visualOptions: snackbarOptions)
                    .Show(ct);
                await Task.Delay(userInfo.SnackbarDuration, ct);
                return 0;
            }

            // WhenAny returns the task that finished first. The second await unwraps its value or
            // rethrows its failure, such as cancellation through ct.
            return await await Task.WhenAny(ShowSnackbarUntilDurationElapsedAsync(), tcs.Task);
        }

        public Task<int> ShowAsActionSheetAsync(UserInfo userInfo)
        {
            return Observable
                .FromAsync(ct => ShowAsActionSheetOnPlatformAsync(userInfo))
                .SubscribeOn(_mainScheduler)
                .ToTask();
        }

        public Task<DialogPromptResult> ShowAsPromptAsync(UserInfo userInfo)
        {
            return Observable
                .FromAsync(ct => ShowAsPromptOnPlatformAsync(userInfo))
                .SubscribeOn(_mainScheduler)
                .ToTask();
        }

        public async Task<bool> ShowDeleteEditionsDialogAsync(int itemsCount)
        {
            var translation = _t();

            var userInfo = new UserInfoBuilder()
                .WithTitle(translation.alert_dialog_delete_selected_editions_title)
                .WithMessage(translation.alert_dialog_delete_selected_editions_message.WithParams(itemsCount))
                .WithDefaultButton(translation.delete)
                .WithCancelButton(translation.cancel)
                .Build();

            var result = await ShowAsDialogAsync(userInfo);

            // Only index 0 counts as confirmation; the cancel button or any other index yields
            // false.
            return result == 0;
        }

        public async Task<LimitVerifyAction> ShowVerifyStorageLimitDialogAsync()
        {
            var translation = _t();

            var userInfo = new UserInfoBuilder()
                .WithTitle(translation.alert_dialog_should_delete_edition_title)
                .WithMessage(translation.alert_dialog_should_delete_edition_message)
                .WithDefaultButton(translation.delete)
                .WithDefaultButton(translation.delete_always)
                .WithDefaultButton(translation.go_to_settings)
                .WithCancelButton(translation.cancel)
                .Build();

            var result = await ShowAsDialogAsync(userInfo);

            // Indexes 0 to 2 are read as the three default buttons in the order they were added.
            // Anything else, cancel included, means Cancelled.
            return result switch
            {
                0 => LimitVerifyAction.Verified,
                1 => LimitVerifyAction.AlwaysVerified,
                2 => LimitVerifyAction.GoToSettings,
                _ => LimitVerifyAction.Cancelled,
            };
        }

        public async Task<LimitVerifyAction> ShowDeleteLeastRecentlyUsedEditionsDialogAsync(int deleteCount)
        {
            var translation = _t();

            var userInfo = new UserInfoBuilder()
                .WithTitle(translation.alert_dialog_should_delete_edition_title)
                .WithMessage(translation.disk_memory_deletion_dialog_description.WithParams(deleteCount))
                .WithDefaultButton(translation.delete)
                .WithCancelButton(translation.cancel)
                .Build();

            var result = await ShowAsDialogAsync(userInfo);

            // Any index other than 0 is treated as a cancel.
            return result == 0 ? LimitVerifyAction.Verified : LimitVerifyAction.Cancelled;
        }

        public async Task ShowErrorSnackbarAsync(string message, Exception? e = null)
        {
            // A NotModified HTTP failure shows nothing. A missing network shows the fixed
            // no-internet text in place of the given message. Anything else appends the error
            // text: "Sync failed" with exception message "Timeout" becomes "Sync failed: Timeout".
            switch (e)
            {
                case FlurlHttpException e2 when e2.IsApiException(HttpStatusCode.NotModified):
                    await Task.CompletedTask;
                    break;
                case NoNetworkException:
                    await ShowAsSnackbarAsync(new UserInfoBuilder()
                        .WithMessage(_t().alert_dialog_no_internet_connection_message)
                        .Build());
                    break;
                default:
                    await ShowAsync(new UserInfoBuilder()
                        .WithMessage(message + (e is null ? "" : $": {await GetErrorMessageAsync(e)}"))
                        .As(UserInfoType.Snackbar)
                        .Build());
                    break;
            }
        }

        private static Task<string> GetErrorMessageAsync(Exception e)
        {
            return e switch
            {
                FlurlHttpException e2 => GetErrorMessageAsync(e2),
                _ => Task.FromResult(e.Message)
            };
        }

        /// <summary>
        /// Uses the ErrorMessage parsed from the response body. If the body has none, or reading or
        /// parsing throws for any reason such as a missing response, the exception's own message is
        /// used.
        /// </summary>
        private static async Task<string> GetErrorMessageAsync(FlurlHttpException e)
        {
            try
            {
                var content = await e.Call.Response.GetStringAsync();
                return ApiError.FromJson(content)?.ErrorMessage ?? e.Message;
            }
            catch (Exception)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Only Dialog goes to the dialog path; every other type, Snackbar included, is shown as a
        /// snackbar.
        /// </summary>
        private Task<int> ShowAsync(UserInfo userInfo)
        {
            return userInfo.AsType switch
            {
                UserInfoType.Dialog => ShowAsDialogAsync(userInfo),
                _ => ShowAsSnackbarAsync(userInfo),
            };
        }

        public async Task ShowErrorDialogAsync(string message, Exception? e = null)
        {
            // A missing network replaces the caller's title and message with the fixed no-internet
            // text.
            if (e is NoNetworkException)
            {
                await ShowAsDialogAsync(new UserInfoBuilder()
                    .WithMessage(_t().alert_dialog_no_internet_connection_message)
                    .WithDefaultButton(_t().ok)
                    .As(UserInfoType.Dialog)
                    .Build());
                return;
            }

            // Without an exception, the dialog shows the title with an empty message.
            var errorMessage = e is not null
                ? await GetErrorMessageAsync(e)
                : "";

            await ShowAsync(new UserInfoBuilder()
                .WithTitle(message)
                .WithMessage(errorMessage)
                .WithDefaultButton(_t().ok)
                .As(UserInfoType.Dialog)
                .Build());
        }

        /// <summary>
        /// For subclasses that dismiss on a timeout. TrySetResult leaves an answer the user already
        /// gave untouched, so Cancel is set only if nothing completed first. The delay itself
        /// cannot be cancelled.
        /// </summary>
        protected async Task SetResultToCancelledAfterDurationAsync(
            TaskCompletionSource<int> tcs, TimeSpan duration)
        {
            await Task.Delay(duration);
            tcs.TrySetResult(DialogButtonIndex.Cancel);
        }
    }
}

/*
 * Shows dialogs, snackbars, action sheets and prompts, leaving the drawing to subclasses through
 * four abstract platform methods. Each public Show method starts its platform call on the main
 * scheduler and hands back a Task. The helper dialogs build a UserInfo with translated texts, read
 * fresh from the _t factory on each call. They turn the returned button index into a bool or a
 * LimitVerifyAction. The error helpers turn exceptions into text, preferring an error message from
 * a Flurl response body, and handle missing network separately.
 */
using System;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Flurl.Http;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Models;
using DorleVan.Models.Settings;
using DorleVan.Models.Storage;
using DorleVan.Models.UserInteraction;

namespace DorleVan.Services.UserInteraction
{
    public abstract class UserInteractionServiceBase : IUserInteractionService
    {
        private readonly Func<TranslationSettings> _t;
        private readonly IScheduler _mainScheduler;

        protected UserInteractionServiceBase(Func<TranslationSettings> t, IScheduler mainScheduler)
        {
            _t = t;
            _mainScheduler = mainScheduler;
        }

        /// <summary>
        /// FromAsync delays the platform call until ToTask subscribes, and SubscribeOn makes that
        /// subscription, and so the start of the call, run on the main scheduler. The other three
        /// wrappers follow the same pattern.
        /// </summary>
        public Task<int> ShowAsDialogAsync(UserInfo userInfo)
            => Observable.FromAsync(ct => ShowAsDialogOnPlatformAsync(userInfo))
                .SubscribeOn(_mainScheduler)
                .ToTask();

        public Task<int> ShowAsSnackbarAsync(UserInfo userInfo)
            => Observable.FromAsync(ct => ShowAsSnackbarOnPlatformAsync(userInfo))
                .SubscribeOn(_mainScheduler)
                .ToTask();

        public Task<int> ShowAsActionSheetAsync(UserInfo userInfo)
            => Observable.FromAsync(ct => ShowAsActionSheetOnPlatformAsync(userInfo))
                .SubscribeOn(_mainScheduler)
                .ToTask();

        public Task<DialogPromptResult> ShowAsPromptAsync(UserInfo userInfo)
            => Observable.FromAsync(ct => ShowAsPromptOnPlatformAsync(userInfo))
                .SubscribeOn(_mainScheduler)
                .ToTask();

        public async Task<bool> ShowDeleteEditionsDialogAsync(int itemsCount)
        {
            var t = _t();

            var deletingInfo = new UserInfoBuilder()
                .WithTitle(t.alert_dialog_delete_selected_editions_title)
                .WithMessage(t.alert_dialog_delete_selected_editions_message.WithParams(itemsCount))
                .WithDefaultButton(t.delete)
                .WithCancelButton(t.cancel)
                .Build();

            // Only index 0, the Delete button, yields true. Any other result, such as -1 set by
            // SetResultToCancelledAfterDurationAsync, yields false.
            return await ShowAsDialogAsync(deletingInfo) == 0;
        }

        public async Task<LimitVerifyAction> ShowVerifyStorageLimitDialogAsync()
        {
            var t = _t();
            var disclaimerInfo = new UserInfoBuilder()
                .WithTitle(t.alert_dialog_should_delete_edition_title)
                .WithMessage(t.alert_dialog_should_delete_edition_message)
                .WithDefaultButton(t.delete)
                .WithDefaultButton(t.delete_always)
                .WithDefaultButton(t.go_to_settings)
                .WithCancelButton(t.cancel)
                .Build();
           
            // The result is read as the index of the default button pressed, in the order added: 0
            // is Delete, 1 is Delete always and 2 is Go to settings. Any other value, including
            // the cancel button's or -1, becomes Cancel.
            switch (await ShowAsDialogAsync(disclaimerInfo))
            {
                case 0:
                {
                    return LimitVerifyAction.Delete;
                }
                case 1:
                {
                    return LimitVerifyAction.DeleteAlways;
                }
                case 2:
                {
                    return LimitVerifyAction.GoToSettings;
                }
                default:
                {
                    return LimitVerifyAction.Cancel;
                }
            }
        }

        public async Task<LimitVerifyAction> ShowDeleteLeastRecentlyUsedEditionsDialogAsync(int deleteCount)
        {
            var t = _t();
            
            var disclaimerInfo = new UserInfoBuilder()
                .WithTitle(t.alert_dialog_should_delete_edition_title)
                .WithMessage(t.disk_memory_deletion_dialog_description.WithParams(deleteCount))
                .WithDefaultButton(t.delete)
                .WithCancelButton(t.cancel)
                .Build();

            var response = await ShowAsDialogAsync(disclaimerInfo);
            return response == 0 
                ? LimitVerifyAction.Delete
                : LimitVerifyAction.Cancel;
        }

        public async Task ShowErrorSnackbarAsync(string message, Exception? e = null)
        {
            // A Flurl error that IsApiException reports as Not Modified shows nothing. A
            // no-network error shows a fixed translated message instead of the caller's. Anything
            // else appends the error detail: "Sync failed" with an exception message of "Timeout"
            // becomes "Sync failed: Timeout", and stays "Sync failed" when e is null.
            switch (e)
            {
                case FlurlHttpException flurlException when flurlException.IsApiException(HttpStatusCode.NotModified):
                    await Task.CompletedTask;
                    break;
                
                case NoNetworkException _:
                {
                    var info = new UserInfoBuilder()
                        .WithMessage(_t().alert_dialog_no_internet_connection_message)
                        .Build();
                    
                    await ShowAsSnackbarAsync(info);
                    break;
                }

                default:
                {
                    var info = new UserInfoBuilder()
                        .WithMessage($"{message}{(e == null ? "" : $": {await GetErrorMessageAsync(e)}")}")
                        .As(UserInfoType.Snackbar)
                        .Build();
            
                    // The info is built as a Snackbar, so ShowAsync routes it to
                    // ShowAsSnackbarAsync.
                    await ShowAsync(info);
                    break;
                }
            }
        }

        /// <summary>
        /// The type test picks the Flurl overload, which can read a server-supplied message; other
        /// exceptions give their own Message.
        /// </summary>
        private static Task<string> GetErrorMessageAsync(Exception e) 
            => e is FlurlHttpException flurlException
                ? GetErrorMessageAsync(flurlException)
                : Task.FromResult(e.Message);

        /// <summary>
        /// The response body is parsed as ApiError JSON. A null result, a null ErrorMessage, or any
        /// exception while reading or parsing falls back to the exception's Message.
        /// </summary>
        private static async Task<string> GetErrorMessageAsync(FlurlHttpException e)
        {
            try
            {
                var response = await e.Call.Response.GetStringAsync();
                var error = ApiError.FromJson(response);
                return error?.ErrorMessage ?? e.Message;
            }
            catch (Exception)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Only Dialog goes to a dialog; every other type, action sheets included, is shown as a
        /// snackbar.
        /// </summary>
        private Task<int> ShowAsync(UserInfo userInfo)
            => userInfo.AsType switch
            {
                UserInfoType.Dialog => ShowAsDialogAsync(userInfo),
                _ => ShowAsSnackbarAsync(userInfo)
            };

        public async Task ShowErrorDialogAsync(string message, Exception? e = null)
        {
            // Unlike the snackbar variant there is no Not Modified case, so such errors show a
            // dialog. The caller's message becomes the title, and the body is the error detail, or
            // an empty string when e is null.
            switch (e)
            {
                case NoNetworkException _:
                {
                    var info = new UserInfoBuilder()
                        .WithMessage(_t().alert_dialog_no_internet_connection_message)
                        .WithDefaultButton(_t().ok)
                        .As(UserInfoType.Dialog)
                        .Build();
                    
                    await ShowAsDialogAsync(info);
                    break;
                }

                default:
                {
                    var info = new UserInfoBuilder()
                        .WithTitle(message)
                        .WithMessage($"{(e == null ? "" : await GetErrorMessageAsync(e))}")
                        .WithDefaultButton(_t().ok)
                        .As(UserInfoType.Dialog)
                        .Build();
        
                    await ShowAsync(info);
                    break;
                }
            }
        }

        /// <summary>
        /// Subclasses implement these per platform. The public wrappers start them on the main
        /// scheduler, and the int results are the button indices read by the dialog helpers above.
        /// </summary>
        protected abstract Task<int> ShowAsDialogOnPlatformAsync(UserInfo userInfo);
        
        protected abstract Task<int> ShowAsSnackbarOnPlatformAsync(UserInfo userInfo);

        protected abstract Task<int> ShowAsActionSheetOnPlatformAsync(UserInfo userInfo);

        protected abstract Task<DialogPromptResult> ShowAsPromptOnPlatformAsync(UserInfo userInfo);

        /// <summary>
        /// TrySetResult does nothing if the user has already answered, so the earlier outcome wins.
        /// Otherwise -1 is set, which the dialog helpers above treat as cancel.
        /// </summary>
        protected async Task SetResultToCancelledAfterDurationAsync(TaskCompletionSource<int> tcs, TimeSpan duration)
        {
            await Task.Delay(duration);
            tcs.TrySetResult(-1);
        }
    }
}

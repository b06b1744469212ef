/*
 * Declares the asynchronous prompts shown to the user: generic presenters that take a UserInfo and
 * return an int or a DialogPromptResult, plus dedicated dialogs for deleting editions, storage
 * limits and errors.
 */
using System;
using System.Threading.Tasks;

using DorleVan.Shared.Models.Storage;
using DorleVan.Shared.Models.UserInteraction;

namespace DorleVan.Shared.Services.UserInteraction
{
    public interface IUserInteractionService
    {
        Task<int> ShowAsDialogAsync(UserInfo userInfo);

        Task<int> ShowAsSnackbarAsync(UserInfo userInfo);

        Task<int> ShowAsActionSheetAsync(UserInfo userInfo);

        Task<DialogPromptResult> ShowAsPromptAsync(UserInfo userInfo);


        /// <summary>
        /// Resolves to a bool answer; the count of affected items is passed in by the caller.
        /// </summary>
        Task<bool> ShowDeleteEditionsDialogAsync(int itemsCount);


        Task<LimitVerifyAction> ShowVerifyStorageLimitDialogAsync();

        Task<LimitVerifyAction> ShowDeleteLeastRecentlyUsedEditionsDialogAsync(int deleteCount);


        /// <summary>
        /// The exception is optional, so a message can be reported on its own.
        /// </summary>
        Task ShowErrorSnackbarAsync(string message, Exception? e = null);

        Task ShowErrorDialogAsync(string message, Exception? e = null);
    }
}

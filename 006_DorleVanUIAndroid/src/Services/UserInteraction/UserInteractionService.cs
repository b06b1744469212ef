/*
 * Shows prompts on Android as a non-cancelable alert, a bottom-sheet action sheet, or an alert
 * with input fields. Each form creates a TaskCompletionSource, attaches click handlers that
 * complete it with the tapped button's list position or DialogButtonIndex.Cancel, shows the view
 * on the current activity and returns the pending task. TrySetResult is used throughout, so only
 * the first completion counts and later clicks or dismissals are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using Orientation = Android.Widget.Orientation;
using Plugin.CurrentActivity;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Resources;

namespace DorleVan.UI.Android.Services.UserInteraction
{
    public sealed class UserInteractionService : UserInteractionServiceBase
    {
        private readonly ICurrentActivity _current;

        public UserInteractionService(Func<TranslationSettings> t, ICurrentActivity current, IScheduler? mainScheduler = null)
            : base(t, mainScheduler)
        {
            _current = current;
        }

        protected sealed override Task<int> ShowAsDialogOnPlatformAsync(UserInfo userInfo)
        {
            var tcs = new TaskCompletionSource<int>();
            // Every view is built on the current activity; the null-forgiving operator assumes one
            // is available when the prompt is shown.
            var dialog = new CustomAlertDialog(_current.Activity!);

            dialog.SetTitle(userInfo.Title);
            dialog.SetMessage(userInfo.Message);
            // With cancel disabled, back presses and outside taps do nothing, so the task
            // completes only from a button; at least one default or cancel text must be given or
            // it never completes.
            dialog.SetCancelable(false);

            AddDefaultButtonsToDialog(tcs, dialog, userInfo.DefaultButtonTexts);
            AddCancelButtonToDialogIfNeeded(tcs, dialog, userInfo.CancelButtonText);

            dialog.Show();

            return tcs.Task;
        }

        private void AddDefaultButtonsToDialog(TaskCompletionSource<int> tcs, CustomAlertDialog dialog, IList<string> defaultButtonTexts)
        {
            // A button's result is its position in the list, so texts Save and Discard resolve to
            // 0 and 1.
            for (var i = 0; i < defaultButtonTexts.Count; i++)
            {
                dialog.AddDefaultButton(defaultButtonTexts[i], CreateButtonClickHandler(tcs, i));
            }
        }

        /// <summary>
        /// The index is passed in as a parameter so each handler captures its own value; a lambda
        /// on the shared for-loop variable would see its final value, the list count, for every
        /// button.
        /// </summary>
        private static EventHandler CreateButtonClickHandler(TaskCompletionSource<int> tcs, int index)
        {
            return (_, _) => tcs.TrySetResult(index);
        }

        private static void AddCancelButtonToDialogIfNeeded(TaskCompletionSource<int> tcs, CustomAlertDialog dialog, string? cancelButtonText)
        {
            // Null or empty text means no cancel button; otherwise it is added after the default
            // ones and resolves to DialogButtonIndex.Cancel instead of a position.
            if (!string.IsNullOrEmpty(cancelButtonText))
            {
                dialog.AddDefaultButton(cancelButtonText, (_, _) => tcs.TrySetResult(DialogButtonIndex.Cancel));
            }
        }

        protected override Task<int> ShowAsActionSheetOnPlatformAsync(UserInfo userInfo)
        {
            var tcs = new TaskCompletionSource<int>();
            var dialog = new BottomSheetDialog(_current.Activity!);
            var contentView = new LinearLayout(_current.Activity!);
            // Horizontal padding of 12 density-independent units, converted to pixels for the
            // current screen.
            var padding = 12.ToDip(_current.Activity);

            contentView.SetBackgroundColor(ColorsDictionary.KioskBackground);
            contentView.SetPaddingLeft(padding);
            contentView.SetPaddingRight(padding);
            contentView.Orientation = Orientation.Vertical;

            AddTitleToActionSheetIfNeeded(contentView, userInfo.Title);
            AddDefaultButtonsToActionSheet(tcs, dialog, contentView, userInfo.DefaultButtonTexts);

            dialog.SetContentView(contentView);
            // Any dismissal, whether swipe, outside tap, back press or the Dismiss call after a
            // button click, reports Cancel; after a click the index is already set, so this
            // TrySetResult is a no-op.
            dialog.SetOnDismissListener(new DialogInterfaceOnDismissListener(_ => tcs.TrySetResult(DialogButtonIndex.Cancel)));
            dialog.Show();

            return tcs.Task;
        }

        private void AddTitleToActionSheetIfNeeded(global::Android.Views.ViewGroup contentView, string? title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                var titleTextView = new TextView(_current.Activity!, null, 0, Resource.Style.SubHeadlineTextStyle);
                var padding = 12.ToDip(_current.Activity);

                titleTextView.SetPaddingTop(padding);
                titleTextView.SetPaddingBottom(padding);
                titleTextView.SetTextColor(ColorsDictionary.KioskText);
                titleTextView.Text = title;
                titleTextView.TextSize = 14;
                titleTextView.Gravity = global::Android.Views.GravityFlags.Center;

                contentView.AddView(titleTextView);
            }
        }

        private void AddDefaultButtonsToActionSheet(TaskCompletionSource<int> tcs, BottomSheetDialog dialog, global::Android.Views.ViewGroup contentView, IList<string> defaultButtonTexts)
        {
            for (var i = 0; i < defaultButtonTexts.Count; i++)
            {
                // Copied per iteration so each click lambda captures its own index, for the same
                // reason as in CreateButtonClickHandler.
                var index = i;

                contentView.AddView(CreateActionSheetButton(defaultButtonTexts[i], _ =>
                {
                    tcs.TrySetResult(index);
                    // The result is set before dismissing so the dismiss listener's Cancel cannot
                    // win.
                    dialog.Dismiss();
                }));
            }
        }

        private Button CreateActionSheetButton(string text, Action<global::Android.Views.View> clickAction)
        {
            var button = new Button(_current.Activity!);
            var padding = 16.ToDip(_current.Activity);

            button.SetPaddingTop(padding);
            button.SetPaddingBottom(padding);
            button.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
            button.SetTextColor(ColorsDictionary.KioskText);
            button.SetOnClickListener(new OnClickListener(clickAction));
            button.Text = text;
            button.TextSize = 16;
            button.Gravity = global::Android.Views.GravityFlags.Center;

            return button;
        }

        protected sealed override async Task<DialogPromptResult> ShowAsPromptOnPlatformAsync(UserInfo userInfo)
        {
            var tcs = new TaskCompletionSource<int>();
            var dialog = new CustomAlertDialog(_current.Activity!);

            dialog.SetTitle(userInfo.Title);
            dialog.SetMessage(userInfo.Message);
            dialog.SetCancelable(false);
           
            AddInputFieldsToDialog(dialog, userInfo.InputFieldConfigs);
            AddDefaultButtonsToDialog(tcs, dialog, userInfo.DefaultButtonTexts);
            AddCancelButtonToDialogIfNeeded(tcs, dialog, userInfo.CancelButtonText);

            dialog.Show();

            // Input texts are read after the button task completes, so they hold what was typed
            // when the user tapped; the button index and the texts are returned together.
            return new DialogPromptResult(await tcs.Task, dialog.GetInputTexts().ToArray());
        }

        private static void AddInputFieldsToDialog(CustomAlertDialog dialog, IEnumerable<DialogInputFieldConfig> inputFieldConfigs)
        {
            foreach (var config in inputFieldConfigs)
            {
                dialog.AddInputField(config);
            }
        }
    }
}

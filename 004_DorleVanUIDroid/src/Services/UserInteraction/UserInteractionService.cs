/*
 * Shows messages to the user on Android as a non-cancelable alert dialog, a snackbar, a
 * bottom-sheet action list or an alert dialog with input fields. Each platform method returns a
 * task that completes with the index of the chosen button. It creates a TaskCompletionSource<int>,
 * wires each button's handler to TrySetResult with that button's index, shows the view and returns
 * the still-pending task at once. Cancel buttons and dismissals report -1. The activity from
 * ICurrentActivity hosts every view built here. Since TrySetResult is used, the first result wins
 * and later clicks or dismissals change nothing.
 */
namespace DorleVan.UI.Droid.Services.UserInteraction
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Threading.Tasks;

    using Android.Content;
    using Android.Graphics;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;

    using Google.Android.Material.BottomSheet;
    using Google.Android.Material.Snackbar;

    using Plugin.CurrentActivity;

    using DorleVan.Models.Settings;
    using DorleVan.Models.UserInteraction;
    using DorleVan.UI.Droid.Controls;
    using DorleVan.UI.Droid.Source.Controls;
    using DorleVan.UI.Resources;

    using static DorleVan.UI.Droid.ViewUtils.UiUtils;

    public sealed class UserInteractionService : DorleVan.Services.UserInteraction.UserInteractionServiceBase
    {
        // fields

        private readonly ICurrentActivity _current;

        // constructors

        public UserInteractionService(Func<TranslationSettings> t, ICurrentActivity current, IScheduler mainScheduler = null) : base(t, mainScheduler)
        {
            _current = current;
        }

        // methods

        protected override Task<int> ShowAsDialogOnPlatformAsync(UserInfo userInfo)
        {
            // The caller awaits this task; it stays pending until one of the button handlers below
            // sets a result.
            var tcs = new TaskCompletionSource<int>();

            var dialog = new CustomAlertDialog(_current.Activity);
            dialog.SetTitle(userInfo.Title);
            dialog.SetMessage(userInfo.Message);
            // Without this, back or outside taps could close the dialog with no button setting the
            // result, leaving the returned task pending.
            dialog.SetCancelable(false);
            AddDefaultButtonsToDialog(tcs, dialog, userInfo.DefaultButtonTexts);
            // The cancel button is added after the default buttons and reports -1, so default
            // indexes stay 0..n-1; for example texts "Yes" and "No" plus cancel text "Stop" give
            // 0, 1 and -1.
            AddCancelButtonToDialogIfNeeded(tcs, dialog, userInfo.CancelButtonText);

            dialog.Show();
            return tcs.Task;
        }

        private void AddDefaultButtonsToDialog(TaskCompletionSource<int> tcs, CustomAlertDialog dialog, IList<string> defaultButtonTexts)
        {
            for (var i = 0; i < defaultButtonTexts.Count; i++)
                dialog.AddDefaultButton(defaultButtonTexts[i], CreateButtonClickHandler(tcs, i));
        }

        /// <summary>
        /// A helper is used so each handler captures its own copy of the index; a lambda written
        /// inside the for loop would share the loop variable and report its final value.
        /// </summary>
        private static EventHandler CreateButtonClickHandler(TaskCompletionSource<int> tcs, int index)
        {
            return (_, __) => tcs.TrySetResult(index);
        }

        private static void AddCancelButtonToDialogIfNeeded(TaskCompletionSource<int> tcs, CustomAlertDialog dialog, string cancelButtonText)
        {
            // With null or empty text no cancel button is added, so this dialog can never report
            // -1.
            if (string.IsNullOrEmpty(cancelButtonText)) return;
            dialog.AddDefaultButton(cancelButtonText, (_, __) => tcs.TrySetResult(-1));
        }

        protected override Task<int> ShowAsSnackbarOnPlatformAsync(UserInfo userInfo)
        {
            var tcs = new TaskCompletionSource<int>();

            // The snackbar is attached to the activity's root content view.
            var view = _current.Activity.FindViewById(Android.Resource.Id.Content);
            // The TimeSpan is passed as whole milliseconds, for example 2.5 seconds becomes 2500.
            var snackbar = Snackbar.Make(view, userInfo.Message, (int)userInfo.SnackbarDuration.TotalMilliseconds);
            AddDefaultButtonsToSnackbar(tcs, snackbar, userInfo.DefaultButtonTexts);
            // Ignore drops the returned task instead of awaiting it, so the snackbar is shown
            // right away.
            SetResultToCancelledAfterDurationAsync(tcs, userInfo.SnackbarDuration).Ignore();

            snackbar.Show();
            return tcs.Task;
        }

        private void AddDefaultButtonsToSnackbar(TaskCompletionSource<int> tcs, Snackbar snackbar, IList<string> defaultButtonTexts)
        {
            for (var i = 0; i < defaultButtonTexts.Count; i++)
                snackbar.SetAction(defaultButtonTexts[i], CreateSnackbarAction(tcs, i));
        }

        /// <summary>
        /// Same per-index capture as CreateButtonClickHandler, shaped as the Action&lt;View&gt;
        /// that SetAction takes.
        /// </summary>
        private static Action<View> CreateSnackbarAction(TaskCompletionSource<int> tcs, int index)
        {
            return x => tcs.TrySetResult(index);
        }

        protected override Task<int> ShowAsActionSheetOnPlatformAsync(UserInfo userInfo)
        {
            var tcs = new TaskCompletionSource<int>();

            var dialog = new BottomSheetDialog(_current.Activity);
            var contentView = new LinearLayout(_current.Activity);
            // The same padding value is used on both sides of the vertical list.
            var padding = 12.ToDip(_current.Activity);
            contentView.SetBackgroundColor(ColorsDictionary.KioskBackground);
            contentView.SetPaddingLeft(padding);
            contentView.SetPaddingRight(padding);
            contentView.Orientation = Orientation.Vertical;

            AddTitleToActionSheetIfNeeded(contentView, userInfo.Title);
            AddDefaultButtonsToActionSheet(tcs, dialog, contentView, userInfo.DefaultButtonTexts);

            dialog.SetContentView(contentView);
            // A dismissal that no button caused, such as a swipe down or an outside tap, reports
            // -1.
            dialog.SetOnDismissListener(new DialogInterfaceOnDismissListener(_ => tcs.TrySetResult(-1)));
            dialog.Show();

            return tcs.Task;
        }

        private void AddTitleToActionSheetIfNeeded(ViewGroup contentView, string title)
        {
            if (string.IsNullOrEmpty(title))
                return;

            var titleView = new TextView(_current.Activity, null, 0, Resource.Style.Caption);
            var topBottomPadding = 12.ToDip(_current.Activity);
            titleView.SetPaddingTop(topBottomPadding);
            titleView.SetPaddingBottom(topBottomPadding);
            titleView.SetTextColor(ColorsDictionary.KioskText);
            titleView.Text = title;
            titleView.TextSize = 14;
            titleView.Gravity = GravityFlags.Center;
            contentView.AddView(titleView);
        }

        private void AddDefaultButtonsToActionSheet(TaskCompletionSource<int> tcs, BottomSheetDialog dialog, ViewGroup contentView,
            IList<string> defaultButtonTexts)
        {
            for (var i = 0; i < defaultButtonTexts.Count; i++)
            {
                // Copies i so each click lambda keeps its own index rather than the shared loop
                // variable.
                var index = i;
                contentView.AddView(CreateActionSheetButton(defaultButtonTexts[i], _ =>
                {
                    // The result is set before Dismiss, so the dismiss listener's later
                    // TrySetResult(-1) is ignored; tapping the second button yields 1, not -1.
                    tcs.TrySetResult(index);
                    dialog.Dismiss();
                }));
            }
        }

        private Button CreateActionSheetButton(string text, Action<View> clickAction)
        {
            var button = new Button(_current.Activity);
            var topBottomPadding = 16.ToDip(_current.Activity);
            button.SetPaddingTop(topBottomPadding);
            button.SetPaddingBottom(topBottomPadding);
            // A transparent background makes each button a plain text row on the sheet's kiosk
            // background.
            button.SetBackgroundColor(Color.Transparent);
            button.SetTextColor(ColorsDictionary.KioskText);
            button.SetOnClickListener(new OnClickListener(clickAction));
            button.Text = text;
            button.TextSize = 16;
            button.Gravity = GravityFlags.Center;
            return button;
        }

        protected async override Task<DialogPromptResult> ShowAsPromptOnPlatformAsync(UserInfo userInfo)
        {
            var tcs = new TaskCompletionSource<int>();

            var dialog = new CustomAlertDialog(_current.Activity);
            dialog.SetTitle(userInfo.Title);
            dialog.SetMessage(userInfo.Message);
            dialog.SetCancelable(false);
            AddInputFieldsToDialog(dialog, userInfo.InputFieldConfigs);
            AddDefaultButtonsToDialog(tcs, dialog, userInfo.DefaultButtonTexts);
            AddCancelButtonToDialogIfNeeded(tcs, dialog, userInfo.CancelButtonText);

            dialog.Show();
            // Input texts are read only after a button completes the task, so they hold what was
            // typed at that moment; a cancel gives -1 together with those texts.
            return new DialogPromptResult(await tcs.Task, dialog.GetInputTexts().ToArray());
        }

        private static void AddInputFieldsToDialog(CustomAlertDialog dialog, IEnumerable<DialogInputFieldConfig> inputFieldConfigs)
        {
            foreach (var config in inputFieldConfigs)
                dialog.AddInputField(config);
        }
    }
}

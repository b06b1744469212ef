/*
 * Extension methods that paint Android widgets with the app's palette. They take fixed colors from
 * ColorsDictionary, converted with ToAndroid, and state-dependent color lists from ColorSelectors.
 * The CircularProgressButton overloads set flat background, text and progress colors, while the
 * plain Button overloads install a ripple background built from a selector. The
 * ApplyBrandingColors overloads cover text input layouts, edit texts, switches, seek bars and
 * spinners. The EditText overload also subscribes a focus handler that reapplies the background
 * tint after focus changes.
 */
using Google.Android.Material.TextField;
using Microsoft.Maui.Graphics;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using Android.Content.Res;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Genesis.Logging;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using ATextView = Android.Widget.TextView;
using AButton = Android.Widget.Button;
using Microsoft.Maui;
using Microsoft.Maui.Platform;
using Android.Views;
using Android.Widget;

namespace DorleVan.UI.Android
{
    public static class ColorStyleExtensions
    {
        /// <summary>
        /// Lets callers pass a MAUI color. ToAndroid yields an Android color, so the inner call
        /// binds to the platform overload and does not recurse into this method.
        /// </summary>
        public static void SetBackgroundColor(this AView @this, Color color)
        {
            @this.SetBackgroundColor(color.ToAndroid());
        }
        public static void SetTextColor(this ATextView @this, Color color)
        {
            @this.SetTextColor(color.ToAndroid());
        }

        public static void ApplyPrimaryColors(this CircularProgressButton @this)
        {
            // Background, text and spinner share fixed colors, so the button looks the same in
            // every state.
            @this.SetBackgroundColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
            @this.SetTextColor(ColorsDictionary.ButtonPrimaryText.ToAndroid());
            @this.SetProgressColor(ColorsDictionary.ButtonPrimaryText.ToAndroid());
        }

        public static void ApplyPrimaryColors(this Button @this)
        {
            // The ripple helper from ViewExtensions uses the selector's default color as the
            // resting fill and the whole list for the press ripple.
            @this.SetBackgroundRipple(ColorSelectors.ButtonPrimarySelector);
            // Button derives from TextView, so this resolves to the MAUI-color SetTextColor
            // extension above.
            @this.SetTextColor(ColorsDictionary.ButtonPrimaryText);
        }

        public static void ApplySecondaryColors(this CircularProgressButton @this)
        {
            @this.SetBackgroundColor(ColorsDictionary.ButtonSecondaryBackground.ToAndroid());
            @this.SetTextColor(ColorsDictionary.ButtonSecondaryText.ToAndroid());
            @this.SetProgressColor(ColorsDictionary.ButtonSecondaryText.ToAndroid());
        }

        public static void ApplySecondaryColors(this Button @this)
        {
            @this.SetBackgroundRipple(ColorSelectors.ButtonSecondarySelector);
            @this.SetTextColor(ColorsDictionary.ButtonSecondaryText);
        }

        public static void ApplyBrandingColors(this TextInputLayout @this)
        {
            @this.HintTextColor = ColorSelectors.InputHint;
            @this.DefaultHintTextColor = ColorSelectors.InputHint;
            // ValueOf builds a single-color list, so the end icon keeps the same tint in every
            // state.
            @this.SetEndIconTintList(ColorStateList.ValueOf(ColorsDictionary.ModalViewInput.ToAndroid()));
        }

        public static void ApplyBrandingColors(this EditText @this)
        {
            @this.SetTextColor(ColorsDictionary.ModalViewInputText);
            @this.SetHintTextColor(ColorSelectors.InputHint);
            @this.BackgroundTintList = ColorSelectors.InputBackgroundTint;
            // Each call adds another subscription, so calling this twice on the same EditText runs
            // the handler twice for each focus change.
            @this.FocusChange += OnEditTextFocusChange;
        }

        private static void OnEditTextFocusChange(object? sender, View.FocusChangeEventArgs e)
        {
            if (sender is not EditText editText)
                return;

            // Post queues the reassignment on the view's message queue, so it runs after the
            // current focus-change dispatch has returned.
            editText.Post(() => 
            {
                editText.BackgroundTintList = ColorSelectors.InputBackgroundTint;
            });
        }

        public static void ApplyBrandingColors(this Switch @this)
        {
            // Any failure is logged as a warning and swallowed. Colors set before the exception
            // stay applied.
            try
            {
                var colorStateList = ColorSelectors.SwitchTint;

                @this.SetTextColor(ColorsDictionary.KioskText);
                // Thumb and track share one state list, so both follow the same checked and
                // unchecked colors.
                @this.ThumbTintList = colorStateList;
                @this.TrackTintList = colorStateList;
            }
            catch (Exception ex)
            {
                LoggerService.GetLogger(nameof(ColorStyleExtensions)).Warn(ex, "Applying switch branding colors failed: ");
            }
        }

        public static void ApplyBrandingColors(this SeekBar @this)
        {
            // Thumb and progress bar both take the primary button background as one color for
            // every state.
            var colorStateList = ColorStateList.ValueOf(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
            
            @this.ThumbTintList = colorStateList;
            @this.ProgressTintList = colorStateList;
        }

        public static void ApplyBrandingColors(this Spinner @this)
        {
            // The dropdown popup and the spinner's own background are colored separately: the
            // popup gets a flat drawable and the spinner a tint.
            @this.SetPopupBackgroundDrawable(new global::Android.Graphics.Drawables.ColorDrawable(ColorsDictionary.StorageLimitBackground.ToAndroid()));
            @this.BackgroundTintList = ColorStateList.ValueOf(ColorsDictionary.KioskText.ToAndroid());
        }
    }
}

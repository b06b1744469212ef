/*
 * Applies the app's palette to Android widgets. Thin overloads convert Xamarin.Forms colors to
 * Android colors, and the Apply methods read entries from ColorsDictionary and ColorSelectors to
 * style buttons, progress buttons, text inputs, switches, seek bars and spinners with primary,
 * secondary or branding colors. The EditText variant also subscribes a handler that reapplies the
 * background tint after each focus change.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using BR.Com.Simplepass.Loading_button_lib.CustomViews;
using Google.Android.Material.TextField;
using Org.Adw.Library.Widgets.Discreteseekbar;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using Xamarin.Forms.Platform.Android;
using XColor = Xamarin.Forms.Color;
using AColor = Android.Graphics.Color;

namespace DorleVan.UI.Droid
{
    public static class
        ColorStyleExtensions
    {
        public static void
            SetBackgroundColor(this View @this, XColor color)
        {
            // Calls the platform overload that takes an Android color; ToAndroid changes the
            // argument type, so this does not recurse into itself.
            @this.SetBackgroundColor(color.ToAndroid());
        }

        public static void
            SetTextColor(this TextView @this, XColor color)
        {
            @this.SetTextColor(color.ToAndroid());
        }


        public static void
            ApplyPrimaryColors(this CircularProgressButton @this)
        {
            @this.SetBackgroundColor(ColorsDictionary.ButtonPrimaryBackground);
            @this.SetTextColor(ColorsDictionary.ButtonPrimaryText);
            // The spinner takes a packed ARGB int, so the converted color is cast; it reuses the
            // text color so the bar shows against the button background.
            @this.SetSpinningBarColor((int)ColorsDictionary.ButtonPrimaryText.ToAndroid());
        }

        public static void
            ApplyPrimaryColors(this Button @this)
        {
            // A plain Button gets a ripple built from a state selector instead of the flat color
            // used for CircularProgressButton, so pressed states show feedback.
            @this.SetBackgroundRipple(ColorSelectors.ButtonPrimarySelector);
            @this.SetTextColor(ColorsDictionary.ButtonPrimaryText);
        }

        public static void
            ApplySecondaryColors(this CircularProgressButton @this)
        {
            @this.SetBackgroundColor(ColorsDictionary.ButtonSecondaryBackground);
            @this.SetTextColor(ColorsDictionary.ButtonSecondaryText);
            // Same three steps as the primary variant, with the secondary background and text
            // colors, so the spinning bar again matches the text.
            @this.SetSpinningBarColor((int)ColorsDictionary.ButtonSecondaryText.ToAndroid());
        }

        public static void
            ApplySecondaryColors(this Button @this)
        {
            @this.SetBackgroundRipple(ColorSelectors.ButtonSecondarySelector);
            @this.SetTextColor(ColorsDictionary.ButtonSecondaryText);
        }

        public static void
            ApplyBrandingColors(this TextInputLayout @this)
        {
            // Both hint properties take the same selector, so the floating hint and the resting
            // hint use the same colors.
            @this.HintTextColor = ColorSelectors.InputHint;
            @this.DefaultHintTextColor = ColorSelectors.InputHint;
            // The end icon gets a single-color tint list, so it looks the same in every state.
            @this.SetEndIconTintList(ColorStateList.ValueOf(ColorsDictionary.ModalViewInput.ToAndroid()));
        }

        public static void
            ApplyBrandingColors(this EditText @this)
        {
            @this.SetTextColor(ColorsDictionary.ModalViewInputText);
            @this.SetHintTextColor(ColorSelectors.InputHint);
            @this.BackgroundTintList = ColorSelectors.InputBackgroundTint;
            // The handler is a static method, so no per-view state is captured by the
            // subscription.
            @this.FocusChange += OnEditTextFocusChange;
        }

        private static void OnEditTextFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (sender is EditText editText)
            {
                // Post defers the assignment to a later pass of the UI message loop, after the
                // platform has handled the focus change, so the branding tint is the one left
                // visible.
                editText.Post(() =>
                {
                    editText.BackgroundTintList = ColorSelectors.InputBackgroundTint;
                });
            }
        }

        public static void ApplyBrandingColors(this Switch @this)
        {
            // Any exception while styling is swallowed, which can leave the switch partly or
            // wholly unstyled instead of failing the caller.
            try
            {
                var tintList = ColorSelectors.SwitchTint;
                @this.SetTextColor(ColorsDictionary.KioskText);
                @this.ThumbTintList = tintList;
                @this.TrackTintList = tintList;
            }
            catch (Exception)
            {
            }
        }

        public static void
            ApplyBrandingColors(this DiscreteSeekBar @this)
        {
            var discreteSeekBarColor = ColorsDictionary.ButtonPrimaryBackground.ToAndroid();
            var colorStateList = ColorStateList.ValueOf(discreteSeekBarColor);

            // One single-color state list serves thumb, scrubber and track, so the bar looks the
            // same in every state.
            @this.SetThumbColor(colorStateList, (int)discreteSeekBarColor);
            @this.SetScrubberColor(colorStateList);
            @this.SetTrackColor(colorStateList);
        }

        public static void
            ApplyBrandingColors(this Spinner @this)
        {
            // The dropdown popup gets a solid background, and the closed spinner's background is
            // tinted with the text color.
            @this.SetPopupBackgroundDrawable(new ColorDrawable(ColorsDictionary.StorageLimitBackground.ToAndroid()));
            @this.BackgroundTintList = ColorStateList.ValueOf(ColorsDictionary.KioskText.ToAndroid());
        }
    }
}

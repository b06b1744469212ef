/*
 * Static Android helpers for the UI layer. They parse, tint and compare colors, and set status and
 * navigation bar colors from MAUI colors, choosing icon style from the lightness test in
 * IsColorLight. They also show and hide the soft keyboard, measure views and classify screen size
 * and orientation. Screen orientation is locked from build settings read through the Splat
 * locator, and a mailto intent can be started from a MailTo model.
 */
using Android.Graphics;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Color = Android.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using Microsoft.Maui.ApplicationModel;
using Activity = Android.App.Activity;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using DorleVan.UI.Android;
using Splat;
using Android.Widget;
using AndroidX.Core.Graphics.Drawable;
using Resource = _Microsoft.Android.Resource.Designer.Resource;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Models;
using AndroidApp = Android.App;
using AndroidContent = Android.Content ;
using Android.Net;

namespace DorleVan.UI.Android.ViewUtils;

public static class UiUtils
{
    public static Color ChangeBrightnessOfColor(Color color, float percentage)
    {
        var hsv = new float[3];
        Color.ColorToHSV(color, hsv);
        // Adds percentage to the HSV value, which runs from 0 to 1, so it is an absolute step: a
        // value of 0.6 with -0.2 becomes 0.4.
        hsv[2] = hsv[2] + percentage;
        return new Color((int)Color.HSVToColor(hsv));
    }

    /// <summary>
    /// Expects hex digits without the leading '#'; anything Android cannot parse, including null,
    /// falls back to white.
    /// </summary>
    public static Color ParseColor(string hexColor)
    {
        try
        {
            return Color.ParseColor($"#{hexColor}");
        }
        catch (Exception)
        {
            return Color.White;
        }
    }

    public static void SetStatusAndNavigationBarColor(this Activity activity, Microsoft.Maui.Graphics.Color color)
    {
        var window = activity.Window;
        if (window != null)
        {
            var nativeColor = color.ToPlatform();
            bool useLightStatusBarColor = IsColorLight(nativeColor);

            window.SetStatusBarColor(nativeColor);
            // Light colors get dark status bar icons, and the navigation bar turns black instead
            // of taking the light color.
            window.SetNavigationBarColor(useLightStatusBarColor ? Color.Black : nativeColor);
            // Assigning SystemUiVisibility replaces every flag, so layout flags set by
            // SetStatusBarTransparent are cleared here.
            window.DecorView.SystemUiVisibility = useLightStatusBarColor
                ? (StatusBarVisibility) SystemUiFlags.LightStatusBar
                : StatusBarVisibility.Visible;
        }
    }

    /// <summary>
    /// Uses the same status bar handling as SetStatusAndNavigationBarColor, but converts through
    /// ToAndroid and leaves the navigation bar alone.
    /// </summary>
    public static void SetStatusBarColor(this Activity activity, Microsoft.Maui.Graphics.Color color)
    {
        var window = activity.Window;
        if (window != null)
        {
            var nativeColor = color.ToAndroid();
            window.SetStatusBarColor(nativeColor);
            window.DecorView.SystemUiVisibility = IsColorLight(nativeColor) ? (StatusBarVisibility) SystemUiFlags.LightStatusBar : StatusBarVisibility.Visible;
        }
    }

    public static void SetStatusBarTransparent(Activity activity)
    {
        var window = activity.Window;
        if (window != null)
        {
            // A stable fullscreen layout lets content draw behind the status bar, and the window
            // flag is what makes the bar color take effect.
            window.DecorView.SystemUiVisibility = (StatusBarVisibility) ((int) (SystemUiFlags.LayoutStable | SystemUiFlags.LayoutFullscreen));
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            window.SetStatusBarColor(Color.Transparent);
        }
    }

    public static void SetNavigationBarColor(this Activity activity, Microsoft.Maui.Graphics.Color color)
    {
        var window = activity.Window;
        if (window != null)
        {
            var nativeColor = color.ToAndroid();
            bool useLightStatusBarColor = IsColorLight(nativeColor);

            // A light color is replaced by black, and darker colors are used as given.
            window.SetNavigationBarColor(useLightStatusBarColor ? Color.Black : nativeColor);
        }
    }

    public static bool IsColorLight(Color color)
    {
        var hsv = new float[3];
        // Index 2 of the HSL result is lightness. White (1.0) and 0x808080 (about 0.502) count as
        // light, but pure red (exactly 0.5) does not.
        ColorUtils.ColorToHSL((int) color, hsv);
        return hsv[2] > 0.5f;
    }

    public static void OptOutOfEdgeToEdgeEnforcement(this Context context)
    {
        if (context != null)
        {
            // With force set to false, the overlay only fills in attributes that the theme does
            // not already define.
            context.Theme?.ApplyStyle(Resource.Style.OptOutEdgeToEdgeEnforcement, false);
        }
    }

    public static void HideSoftInputOnTapped(this Activity activity, MotionEvent e)
    {
        // Acts only on touch down, whenever an EditText holds focus, no matter where the tap
        // lands.
        if (e.Action == MotionEventActions.Down)
        {
            var v = activity.CurrentFocus;
            if (v is EditText edit)
            {
                edit.ClearFocus();
                var inputMethodManager = activity.GetSystemService(AndroidContent.Context.InputMethodService) as InputMethodManager;
                inputMethodManager?.HideSoftInputFromWindow(v.WindowToken, HideSoftInputFlags.None);
            }
        }
    }

    public static int GetMeasuredWidth(this View view)
    {
        // An unspecified width asks the view for its natural width, and calling Measure also
        // replaces the view's stored measured size.
        var widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
        var heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(view.Height, MeasureSpecMode.Unspecified);
        view.Measure(widthMeasureSpec, heightMeasureSpec);

        return view.MeasuredWidth;
    }

    public static int GetMeasuredHeight(this View view)
    {
        var measureSpecW = View.MeasureSpec.MakeMeasureSpec(view.Width, MeasureSpecMode.Unspecified);
        var measureSpecH = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
        view.Measure(measureSpecW, measureSpecH);

        return view.MeasuredHeight;
    }

    public static void SetColor(View view, int color)
    {
        if (view != null)
        {
            SetColor(view.Background, color);
        }
    }

    public static void SetColor(Drawable drawable, int color)
    {
        // Multiply keeps white areas at exactly the given color and darkens darker areas further;
        // a null drawable is ignored.
        drawable?.SetColorFilter(new PorterDuffColorFilter(new Color(color), PorterDuff.Mode.Multiply));
    }

    public static void SetColor(ImageButton imageButton, int color)
    {
        imageButton?.SetColorFilter(new PorterDuffColorFilter(new Color(color), PorterDuff.Mode.Multiply));
    }

    /// <summary>
    /// Uses the same parse as ParseColor, but reports failure instead of substituting white.
    /// </summary>
    public static bool IsColorValid(string hexColor)
    {
        try
        {
            Color.ParseColor($"#{hexColor}");
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static GradientDrawable CreateGradientDrawable(string startColorHex, string endColorHex)
    {
        // Invalid hex on either side becomes white, so the gradient is still built.
        var startColor = ParseColor(startColorHex);
        var endColor = ParseColor(endColorHex);

        var colors = new int[] { (int)startColor, (int)endColor };
        return new GradientDrawable(GradientDrawable.Orientation.LeftRight, colors);
    }

    public static int[][] GetPressedStates()
    {
        // Index 0 matches the not-pressed state, since a negated attribute means the state is
        // absent, and index 1 matches the pressed state. Colors paired with these states must
        // follow the same order.
        var states = new int[][]
            {
                new[] { -global::Android.Resource.Attribute.StatePressed },
                new[]  { global::Android.Resource.Attribute.StatePressed }
            };

        return states;
    }
        
    public static bool IsDeviceInPortrait(this Context context)
    {
         return context.Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Portrait;
    }

    public static DeviceOrientation GetDeviceOrientation(this Context context)
    {
        // Any configuration other than portrait, including undefined, is reported as landscape.
        if (context.Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Portrait)
        {
            return DeviceOrientation.Portrait;
        }
        
        return DeviceOrientation.Landscape;
    }

    public static void SetSelectableItemBackgroundBorderless(View view)
    {
        var context = view.Context;
        int[] attributes = { Resource.Attribute.selectableItemBackgroundBorderless };
        var styledAttributes = context.ObtainStyledAttributes(attributes);
        // If the theme lacks the attribute, the id is 0 and the background is removed; the styled
        // attributes must be recycled once they have been read.
        var backgroundResource = styledAttributes.GetResourceId(0, 0);
        view.SetBackgroundResource(backgroundResource);
        styledAttributes.Recycle();
    }

    public static Color GetColorCompat(this Context context, int resId)
    {
        return new Color(ContextCompat.GetColor(context, resId));
    }

    public static Drawable GetDrawableCompat(this Context context, int resId)
    {
        return ContextCompat.GetDrawable(context, resId);
    }

    public static Drawable GetTintedDrawable(this Context context, int drawableResId, Microsoft.Maui.Graphics.Color color)
    {
        var drawable = context.GetDrawableCompat(drawableResId)?.Mutate();
        // Mutated first, so the tint does not affect other users of the same resource.
        DrawableCompat.SetTint(drawable, (int)color.ToAndroid());     
        return drawable;
    }

    public static bool IsSmallScreen(this Context context)
    {
        // Only the size bits of ScreenLayout are compared, so large and xlarge layouts are neither
        // small nor normal, and IsPhoneScreen returns false for them.
        return (context.Resources.Configuration.ScreenLayout & global::Android.Content.Res.ScreenLayout.SizeMask) == global::Android.Content.Res.ScreenLayout.SizeSmall;
    }

    public static bool IsNormalScreen(this Context context)
    {
        return (context.Resources.Configuration.ScreenLayout & global::Android.Content.Res.ScreenLayout.SizeMask) == global::Android.Content.Res.ScreenLayout.SizeNormal;
    }

    public static bool IsPhoneScreen(this Context context)
    {
        return context.IsSmallScreen() || context.IsNormalScreen();
    }

    public static void DismissKeyboard(this Context context, EditText editText)
    {
        if (editText != null)
        {
            ((InputMethodManager)context.GetSystemService(AndroidContent.Context.InputMethodService)).HideSoftInputFromWindow(editText.WindowToken, 0);
            // Turning focusability off and back on drops the field's focus while leaving it
            // focusable for the next tap.
            editText.FocusableInTouchMode = false;
            editText.Focusable = false;
            editText.FocusableInTouchMode = true;
            editText.Focusable = true;
        }
    }

    public static void ShowKeyboard(this Context context, EditText editText)
    {
        if (editText != null)
        {
            ((InputMethodManager)context.GetSystemService(AndroidContent.Context.InputMethodService)).ShowSoftInput(editText, ShowFlags.Implicit);
        }
    }

    public static void ApplyAppScreenOrientation(AndroidApp.Activity activity)
    {
        activity.RequestedOrientation = GetAppScreenOrientation();
    }

    private static AndroidContent.PM.ScreenOrientation GetAppScreenOrientation()
    {
        // The settings are read from the locator on every call.
        IAppSettingsRepository appSettingsRepository = Locator.Current.GetService<IAppSettingsRepository>();
        BuildSettings settings = appSettingsRepository.BuildSettings;

        // Exactly one enabled orientation locks the screen, while both or neither leave it to the
        // user and the sensor. A landscape lock allows either landscape direction, whereas a
        // portrait lock uses a single direction.
        bool isLandscapeEnabled = settings.IsAppOrientationLandscapeEnabled && !settings.IsAppOrientationPortraitEnabled;
        bool isPortraitEnabled = !settings.IsAppOrientationLandscapeEnabled && settings.IsAppOrientationPortraitEnabled;

        if (isLandscapeEnabled)
        {
            return AndroidContent.PM.ScreenOrientation.UserLandscape;
        }
        if (isPortraitEnabled)
        {
            return AndroidContent.PM.ScreenOrientation.Portrait;
        }
        return AndroidContent.PM.ScreenOrientation.User;
    }

    public static void ApplyKioskScreenOrientation(this AndroidApp.Activity activity)
    {
        activity.RequestedOrientation = GetKioskScreenOrientation(activity);
    }

    /// <summary>
    /// On phone-size screens, every result other than Portrait, UserLandscape included, becomes
    /// Portrait; larger screens keep the result from the settings.
    /// </summary>
    private static AndroidContent.PM.ScreenOrientation GetKioskScreenOrientation(Context context)
    {
        var orientation = GetAppScreenOrientation();

        // Override to locked portrait on phones
        if ((orientation != AndroidContent.PM.ScreenOrientation.Portrait) && context.IsPhoneScreen())
        {
            return AndroidContent.PM.ScreenOrientation.Portrait;
        }

        return orientation;
    }

    public static void ApplyReaderScreenOrientation(AndroidApp.Activity activity)
    {
        activity.RequestedOrientation = GetReaderScreenOrientation();
    }

    private static AndroidContent.PM.ScreenOrientation GetReaderScreenOrientation()
    {
        IAppSettingsRepository appSettingsRepository = Locator.Current.GetService<IAppSettingsRepository>();
        BuildSettings settings = appSettingsRepository.BuildSettings;

        bool isReaderLandscapeEnabled = settings.IsReaderOrientationLandscapeEnabled && !settings.IsReaderOrientationPortraitEnabled;
        bool isReaderPortraitEnabled = !settings.IsReaderOrientationLandscapeEnabled && settings.IsReaderOrientationPortraitEnabled;
        bool isAppLandscapeEnabled = settings.IsAppOrientationLandscapeEnabled && !settings.IsAppOrientationPortraitEnabled;
        bool isAppPortraitEnabled = !settings.IsAppOrientationLandscapeEnabled && settings.IsAppOrientationPortraitEnabled;

        // Landscape is checked first, so reader portrait-only combined with app landscape-only
        // gives UserLandscape; portrait applies only when neither level asks for landscape alone.
        if (isReaderLandscapeEnabled || isAppLandscapeEnabled)
        {
            return AndroidContent.PM.ScreenOrientation.UserLandscape;
        }
        if (isReaderPortraitEnabled || isAppPortraitEnabled)
        {
            return AndroidContent.PM.ScreenOrientation.Portrait;
        }
        return AndroidContent.PM.ScreenOrientation.User;
    }
        
    public static int GetStatusBarHeight(this global::Android.Content.Res.Resources resources)
    {
        var resourceId = resources.GetIdentifier("status_bar_height", "dimen", "android");

        // When the system dimension is missing, 24 dp is scaled to pixels, so a density of 3.0
        // gives 72.
        if (resourceId <= 0) {
            return (int)(24 * resources.DisplayMetrics.Density);
        }
     return resources.GetDimensionPixelSize(resourceId);
    }

    public static void SendMailToIntent(AndroidContent.Context context, MailTo mailTo)
    {
        // SENDTO with a mailto URI limits the handlers to mail apps, and a null recipient still
        // yields a bare mailto URI.
        var intent = new AndroidContent.Intent(AndroidContent.Intent.ActionSendto, global::Android.Net.Uri.FromParts("mailto", mailTo.To ?? "", null));
        intent.PutExtra(AndroidContent.Intent.ExtraEmail, new[] { mailTo.To });
        intent.PutExtra(AndroidContent.Intent.ExtraSubject, mailTo.Subject);
        // Cc is a comma-separated string that is split into an address array; a null Cc leaves the
        // extra null.
        intent.PutExtra(AndroidContent.Intent.ExtraCc, mailTo.Cc?.Split(','));
        intent.PutExtra(AndroidContent.Intent.ExtraText, mailTo.Body);
        context.StartActivity(intent);
    }

    public static int GetStatusBarHeight(AndroidContent.Context context, int defaultHeight = 63)
    {
        var resources = context.Resources; 
        var resId = resources?.GetIdentifier("status_bar_height", "dimen", "android");
        // The default is in pixels, is not scaled, and is used only when the context has no
        // resources.
        return resources?.GetDimensionPixelSize((resId).Value) ?? defaultHeight;
    }
}

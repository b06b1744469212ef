/*
 * General helpers for Android views. They embed MAUI pages and content views into an activity and
 * tint toolbars, image views and drawables. They swap bitmaps into image views while releasing the
 * bitmap shown before, and they adjust padding, margins and height. They also adapt .NET delegates
 * to animators, posting and long-click listeners, and map activity types to identifier strings.
 * Wrappers whose names end in Safe or Save catch exceptions from the platform call and log them
 * instead of throwing. Margins given to SetMargins are converted from dp through ToDip, while the
 * padding and height helpers take raw pixels.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Text;
using Android.Webkit;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using Genesis.Logging;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Embedding;
using Microsoft.Maui.Controls.Platform;
using DorleVan.UI.Android.Fragments.ContentFeed;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Android.Views;

namespace DorleVan.UI.Android
{
    public static class ViewExtensions
    {
        public static global::Android.Views.View ToPlatform(this Microsoft.Maui.Controls.Page @this, Activity activity)
        {
            // The MAUI context is obtained for this specific activity, and ToPlatformEmbedded
            // builds the native view tree for the page inside that context.
            var mauiContext = TORDENIAApplication.MauiContext(activity);
            var platformView = @this.ToPlatformEmbedded(mauiContext);

            return platformView;
        }

        /// <summary>
        /// Same embedding path as the Page overload, for a ContentView.
        /// </summary>
        public static global::Android.Views.View ToPlatform(
            this Microsoft.Maui.Controls.ContentView @this,
            Activity activity)
        {
            var mauiContext = TORDENIAApplication.MauiContext(activity);
            var platformView = @this.ToPlatformEmbedded(mauiContext);

            return platformView;
        }

        public static void SetOverflowIconColor(this Toolbar toolbar, global::Android.Graphics.Color color)
        {
            UiUtils.SetColor(toolbar.OverflowIcon, color);
        }

        public static void SetImageButtonsColor(this Toolbar toolbar, global::Android.Graphics.Color color)
        {
            // Children that are not ImageButton become null through the as cast and are still
            // passed to UiUtils.SetColor.
            for (var i = 0; i < toolbar.ChildCount; i++)
            {
                UiUtils.SetColor(toolbar.GetChildAt(i) as global::Android.Widget.ImageButton, color);
            }
        }

        public static void SetInputTextLayoutColor(this global::Android.Widget.EditText editText, global::Android.Graphics.Color color)
        {
            // The edit text's own background drawable is tinted first, independently of the
            // reflection below, so it changes even if the reflection fails.
            AndroidX.Core.Graphics.Drawable.DrawableCompat.SetTint(editText.Background, color);

            // If the parent is not a TextInputLayout, layout is null here.
            var layout = editText.Parent as Google.Android.Material.TextField.TextInputLayout;

            try
            {
                // The hint colors are private fields of the Material TextInputLayout, so they are
                // written through Java reflection. GetDeclaredField throws when the field is not
                // declared under this name, and the catch then logs the error. If the first field
                // succeeds and the second fails, only the default hint color has changed.
                var field = Java.Lang.Class
                    .FromType(typeof(Google.Android.Material.TextField.TextInputLayout))
                    .GetDeclaredField("mDefaultTextColor");

                field.Accessible = true;
                field.Set(layout, new global::Android.Content.Res.ColorStateList(new int[][] { new int[1] }, new int[] { color }));

                var focusField = Java.Lang.Class
                    .FromType(typeof(Google.Android.Material.TextField.TextInputLayout))
                    .GetDeclaredField("mFocusedTextColor");

                focusField.Accessible = true;
                focusField.Set(layout, new global::Android.Content.Res.ColorStateList(new int[][] { new int[1] }, new int[] { color }));
            }
            catch (Exception e)
            {
                LoggerService.GetLogger(nameof(ViewExtensions)).Error(e, "Exception caught in SetInputTextLayoutColor:\n");
                return;
            }
        }

        public static void SetSelectableItemBackground(this global::Android.Views.View view)
        {
            // Resolves the theme's selectableItemBackground attribute to a drawable resource id.
            // GetResourceId falls back to 0 when the attribute does not resolve, and a 0 id
            // removes the view's background.
            var attrs = new[] { Resource.Attribute.selectableItemBackground };
            var styledAttrs = view.Context.ObtainStyledAttributes(attrs);
            view.SetBackgroundResource(styledAttrs.GetResourceId(0, 0));
            // Recycle hands the TypedArray back to the system, so it must come after the id has
            // been read.
            styledAttrs.Recycle();
        }

        public static void SetImageBitmapCleanWithFadeAnimation(
            this global::Android.Widget.ImageView imageView,
            global::Android.Graphics.Bitmap bitmap,
            float alpha = 1.0f)
        {
            // Alpha is set to zero before the swap so the new bitmap never shows at full opacity,
            // then the animator fades it in to the requested alpha.
            imageView.Alpha = 0.0f;
            imageView.SetImageBitmapClean(bitmap);
            imageView.Animate().Alpha(alpha);
        }

        public static void SetImageBitmapClean(this global::Android.Widget.ImageView imageView, Bitmap bitmap)
        {
            // The previously shown bitmap is recycled before the new one is set. A bitmap handed
            // to this method must therefore not be displayed elsewhere once it is replaced later.
            imageView.RecycleAndDisposeBitmap();
            imageView.SetImageBitmap(bitmap);
        }

        static void RecycleAndDisposeBitmap(this global::Android.Widget.ImageView imageView)
        {
            // Only a BitmapDrawable's bitmap is released. Other drawable types and an image view
            // with no drawable are skipped by the as cast and the null-conditional calls.
            var drawable = imageView.Drawable as BitmapDrawable;
            var bmp = drawable?.Bitmap;
            bmp?.Recycle();
            bmp?.Dispose();
        }

        public static void SetImageDrawableClean(this global::Android.Widget.ImageView imageView, global::Android.Graphics.Drawables.Drawable drawable)
        {
            imageView.RecycleAndDisposeBitmap();
            imageView.SetImageDrawable(drawable);
        }

        public static void SetTintColor(
            this global::Android.Widget.ImageView imageView,
            int colorResId)
        {
            // colorResId is a color resource id resolved against the view's context through
            // ContextCompat, not a packed ARGB value.
            var color = new global::Android.Graphics.Color(ContextCompat.GetColor(imageView.Context!, colorResId));
            imageView.SetTintColor(color);
        }

        public static void SetTintColor(this global::Android.Widget.ImageView imageView, global::Android.Graphics.Color color)
        {
            imageView.ImageTintList = global::Android.Content.Res.ColorStateList.ValueOf(color);
        }

        public static void SetTintColor(this global::Android.Widget.ImageView imageView, Microsoft.Maui.Graphics.Color color)
        {
            imageView.ImageTintList = global::Android.Content.Res.ColorStateList.ValueOf(color.ToAndroid());
        }

        public static global::Android.Graphics.Drawables.Drawable SetTintColor(this global::Android.Graphics.Drawables.Drawable inputDrawable, global::Android.Graphics.Color color)
        {
            // Wrap returns a drawable that accepts tints on every API level, and it may differ
            // from inputDrawable, so callers must use the returned value. SrcIn keeps the shape's
            // alpha and replaces its color.
            var drawable = AndroidX.Core.Graphics.Drawable.DrawableCompat.Wrap(inputDrawable);
            AndroidX.Core.Graphics.Drawable.DrawableCompat.SetTint(drawable, color);
            AndroidX.Core.Graphics.Drawable.DrawableCompat.SetTintMode(drawable, global::Android.Graphics.PorterDuff.Mode.SrcIn);
            return drawable;
        }

        public static void SetImageBitmapAsFitTopWithFadeAnimation(
            this global::Android.Widget.ImageView image,
            Bitmap bitmap,
            float alpha = 1.0f)
        {
            image.Alpha = 0.0f;
            image.SetImageBitmapAsFitTop(bitmap);
            image.Animate().Alpha(alpha);
        }

        public static void SetImageBitmapAsFitTop(this global::Android.Widget.ImageView imageView, Bitmap bitmap)
        {
            // Scales the bitmap to the view's width and keeps the translation and skew entries of
            // the current matrix. For example, a 1080-wide view and a 540x900 bitmap give a factor
            // of 2.0, so the bitmap is drawn at 1080x1800 and anything below the view's height is
            // cut off. Before layout the view's Width is 0, which gives a factor of 0.
            var matrix = imageView.ImageMatrix;
            var scaleFactor = (float)imageView.Width / bitmap.Width;
            var values = new float[9];
            matrix.GetValues(values);

            values[Matrix.MscaleX] = scaleFactor;
            values[Matrix.MscaleY] = scaleFactor;
            matrix.SetValues(values);

            // The matrix only takes effect with the Matrix scale type.
            imageView.SetScaleType(global::Android.Widget.ImageView.ScaleType.Matrix);
            imageView.ImageMatrix = matrix;

            imageView.SetImageBitmapClean(bitmap);
        }

        public static void SetTextBold(this global::Android.Widget.TextView textView, string boldText)
        {
            var initialText = textView.Text;
            if (!string.IsNullOrEmpty(initialText))
            {
                // Both strings are lowercased for matching, but the inserted bold segment keeps
                // boldText's own casing. For example, "Hello World" with "world" becomes "Hello
                // <b>world</b>". Only the first occurrence is bolded.
                var index = initialText
                    .ToLower()
                    .IndexOf(boldText.ToLower(), StringComparison.CurrentCulture);

                var lastIndex = index + boldText.Length;
                // IndexOf returns -1 when there is no match, and then the text is left untouched.
                if (index >= 0 && lastIndex >= 0)
                {
                    var before = initialText[..index];
                    var after = initialText.Substring(lastIndex, initialText.Length - lastIndex);
                    var str = $"{before}<b>{boldText}</b>{after}";
                    textView.TextFormatted = Html.FromHtml(str, FromHtmlOptions.ModeLegacy);
                }
            }
        }

        public static int ToDip(this int size, global::Android.Content.Context context)
        {
            // Multiplies by the display density and truncates toward zero. For example, 16 on a
            // screen with density 2.75 gives 44 pixels.
            return (int)(size * context.Resources!.DisplayMetrics!.Density);
        }

        public static void SetHeight(this global::Android.Views.View view, int height)
        {
            // LayoutParameters is null until the view has a parent or explicit params. Reassigning
            // the params afterwards makes the view lay out again with the new height.
            var layoutParams = view.LayoutParameters;
            layoutParams.Height = height;
            view.LayoutParameters = layoutParams;
        }

        public static void KeepScreenOn(this Activity activity, bool shouldKeepOn)
        {
            if (shouldKeepOn)
            {
                // The flag applies to the whole window while it is visible, not only to one view.
                activity.Window.AddFlags(global::Android.Views.WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                activity.Window.ClearFlags(global::Android.Views.WindowManagerFlags.KeepScreenOn);
            }
        }

        public static void TryInvalidateMemoryCache(this FFImageLoading.IImageService @this)
        {
            try
            {
                // Any exception from clearing the image cache is logged as a warning and does not
                // reach the caller.
                @this.InvalidateMemoryCache();
            }
            catch (Exception e)
            {
                LoggerService.Current.GetLogger(nameof(FFImageLoading.IImageService)).Warn(e, "Caught exception when invalidating memory cache: ");
            }
        }

        /// <summary>
        /// The cast throws unless the view's layout params are CoordinatorLayout params, as they
        /// are for a direct child of a CoordinatorLayout.
        /// </summary>
        public static void SetCoordinatorLayoutBehavior(
            this global::Android.Views.View @this,
            AndroidX.CoordinatorLayout.Widget.CoordinatorLayout.Behavior behavior)
        {
            ((AndroidX.CoordinatorLayout.Widget.CoordinatorLayout.LayoutParams)@this.LayoutParameters).Behavior = behavior;
        }

        public static System.Drawing.Point GetLocationOnScreen(
            this global::Android.Views.View @this)
        {
            var m = new int[2];
            // The platform call fills the array with x and then y, in screen pixels.
            @this.GetLocationOnScreen(m);

            return new System.Drawing.Point(m[0], m[1]);
        }

        public static void SetJustificationModeCompat(this global::Android.Widget.TextView @this, JustificationMode mode)
        {
            // JustificationMode exists only from API 26 (O), so on older devices the call does
            // nothing.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
            {
                @this.JustificationMode = mode;
            }
        }

        public static void SetPadding(this global::Android.Views.View @this, int padding)
        {
            @this.SetPadding(padding, padding, padding, padding);
        }

        public static void SetPaddingTop(this global::Android.Views.View @this, int padding)
        {
            // Each single-side setter reads the other three current paddings and passes them back,
            // so only one side changes. Values are in pixels.
            @this.SetPadding(@this.PaddingLeft, padding, @this.PaddingRight, @this.PaddingBottom);
        }

        public static void SetPaddingBottom(this global::Android.Views.View @this, int padding)
        {
            @this.SetPadding(@this.PaddingLeft, @this.PaddingTop, @this.PaddingRight, padding);
        }

        public static void SetPaddingLeft(this global::Android.Views.View @this, int padding)
        {
            @this.SetPadding(padding, @this.PaddingTop, @this.PaddingRight, @this.PaddingBottom);
        }

        public static void SetPaddingRight(this global::Android.Views.View @this, int padding)
        {
            @this.SetPadding(@this.PaddingLeft, @this.PaddingTop, padding, @this.PaddingBottom);
        }

        public static string GetStringSafe(this global::Android.Content.Context @this, int resId, string defaultValue = "")
        {
            try
            {
                // The lookup is wrapped so a missing or invalid resource id returns defaultValue
                // after logging a warning, instead of throwing.
                return @this.GetString(resId);
            }
            catch (Exception e)
            {
                LoggerService.Current.GetLogger(nameof(ViewExtensions)).Warn(e, "Exception caught when retrieving string resource: ");
                return defaultValue;
            }
        }

        public static global::Android.Views.ViewPropertyAnimator WithStartAction(this global::Android.Views.ViewPropertyAnimator @this, Action action)
        {
            // A null action is passed to the platform as null rather than wrapped in a Runnable.
            return @this.WithStartAction(action == null ? null : new Java.Lang.Runnable(action));
        }

        public static global::Android.Views.ViewPropertyAnimator WithEndAction(this global::Android.Views.ViewPropertyAnimator @this, Action action)
        {
            return @this.WithEndAction(action == null ? null : new Java.Lang.Runnable(action));
        }

        public static Task AwaitDelayedPostAsync(
            this global::Android.Views.View @this,
            long delayMillis,
            CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<System.Reactive.Unit>(cancellationToken);
            // The task completes when the posted runnable runs on the view's message queue, or is
            // cancelled when the token is cancelled.
            var registration = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
            // The registration is disposed when the runnable runs, so a later cancel has no
            // effect. The TrySet calls let whichever of cancellation and completion comes first
            // win without throwing. If cancellation wins, the runnable still runs later and finds
            // the task already finished.
            @this.PostDelayed(() => { registration.Dispose(); tcs.TrySetResult(default); }, delayMillis);
            return tcs.Task;
        }

        public static void SetOnLongClickListener(this global::Android.Views.View @this, Func<global::Android.Views.View, bool> listener)
        {
            @this.SetOnLongClickListener(new OnLongClickListener(listener));
        }

        public static void SetTextAppearanceSave(this global::Android.Widget.TextView @this, int resId)
        {
            try
            {
                // SetTextAppearance with only a resource id exists from API 23. Any exception it
                // throws is logged instead of propagated.
                @this.SetTextAppearance(resId);
            }
            catch (Exception e)
            {
                LoggerService.Current.GetLogger(nameof(ViewExtensions)).Warn(e, "Exception caught when setting text appearance: ");
            }
        }

        public static void NotifyDataSetChangedSave(this AndroidX.RecyclerView.Widget.RecyclerView.Adapter @this)
        {
            try
            {
                // A full data set refresh rebinds every visible item. Exceptions are logged as
                // warnings.
                @this.NotifyDataSetChanged();
            }
            catch (Exception e)
            {
                LoggerService.Current.GetLogger(nameof(ViewExtensions)).Warn(e, "Exception caught when calling NotifyDataSetChanged: ");
            }
        }

        public static void SetItemBackgroundColor(this Google.Android.Material.Navigation.NavigationView @this, global::Android.Content.Res.ColorStateList color)
        {
            // The ripple uses the whole state list, while the resting layer is a flat
            // ColorDrawable of its DefaultColor. With a null mask, the ripple is clipped to that
            // content layer.
            @this.ItemBackground = new global::Android.Graphics.Drawables.RippleDrawable(
                color,
                new global::Android.Graphics.Drawables.ColorDrawable(new global::Android.Graphics.Color(color.DefaultColor)),
                null);
        }

        public static void SetBackgroundRipple(this global::Android.Views.View @this, global::Android.Content.Res.ColorStateList color)
        {
            // Same construction as SetItemBackgroundColor, applied to any view; the button color
            // helpers in ColorStyleExtensions use it.
            var background = new global::Android.Graphics.Drawables.RippleDrawable(
                color,
                new global::Android.Graphics.Drawables.ColorDrawable(new global::Android.Graphics.Color(color.DefaultColor)),
                null);

            @this.SetBackground(background);
        }

        public static void SetMargins(
            this global::Android.Views.View @this,
            int left = -1,
            int top = -1,
            int right = -1,
            int bottom = -1)
        {
            // Views whose layout params do not support margins are left unchanged. -1 keeps that
            // side's current margin, which is already in pixels. Any other value is taken as dp,
            // so top: 8 on a density-2.0 screen becomes 16 pixels. A margin of exactly -1 dp
            // therefore cannot be requested.
            if (@this.LayoutParameters is global::Android.Views.ViewGroup.MarginLayoutParams layoutParams)
            {
                layoutParams.SetMargins(
                    left == -1 ? layoutParams.LeftMargin : left.ToDip(@this.Context!),
                    top == -1 ? layoutParams.TopMargin : top.ToDip(@this.Context!),
                    right == -1 ? layoutParams.RightMargin : right.ToDip(@this.Context!),
                    bottom == -1 ? layoutParams.BottomMargin : bottom.ToDip(@this.Context!));

                // Reassigning the params makes the new margins take effect in the next layout
                // pass.
                @this.LayoutParameters = layoutParams;
            }
        }

        public static string GetViewIdentifier(this global::Android.App.Activity @this)
        {
            // Type patterns are tested in order, so an activity deriving from a listed one gets
            // the first matching identifier. Unlisted activities map to "undefined".
            return @this switch
            {
                AccountActivity => "account",
                Views.ArticleCarouselActivity => "article",
                Views.ContentFeedActivity => "content_feed",
                Views.ContentsCarouselActivity => "content_item",
                ContentSummaryViewActivity => "content_summary",
                CoverDetailViewActivity => "cover_detail",
                ExternalLinksActivity => "external_links",
                HelpActivity => "help",
                HelpOverlayCarouselActivity => "help_overlay_carousel",
                HtmlWidgetActivity => "html_widget",
                ImageGalleryActivity => "image_widget",
                WebViewActivity => "internal_browser",
                MainActivity => "kiosk",
                KioskFileDetailViewActivity => "kiosk_file_detail",
                SignInActivity => "login",
                Containers.ProductsActivity => "products",
                ProductDetailViewActivity => "product_detail",
                PurchaseActivity => "purchase",
                ReaderActivity => "reader",
                Views.MainSearchActivity => "search",
                SelectionModeChooseActionActivity => "selection_mode_choose_action",
                SettingsActivity => "settings",
                Views.TextWidgetCarouselActivity => "text_widget",
                VoucherActivity => "voucher",
                _ => "undefined"
            };
        }

        public static void StopLoadingSafe(this global::Android.Webkit.WebView @this)
        {
            try
            {
                // The null-conditional call makes a null web view a no-op, and exceptions from
                // StopLoading are logged as warnings.
                @this?.StopLoading();
            }
            catch (Exception e)
            {
                LoggerService.Current.GetLogger(nameof(ViewExtensions)).Warn(e, "Exception caught when calling webView.StopLoadingSafe(): ");
            }
        }
    }
}

/*
 * Shows a full-size help panel with an icon, a text and a close button. ShowAsync fades the panel
 * in and returns a task, and the close button fades it out. The task completes only after that
 * fade-out finishes, so callers can await the user's dismissal. The icon size is computed after
 * layout from the available height.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using DorleVan.Shared;
using DorleVan.UI.Android.ViewUtils;
using System.Threading.Tasks;
using DorleVan.Shared.Utility;
using View = Android.Views.View;

namespace DorleVan.UI.Android.Controls;

public class HelpOverlay : RelativeLayout
{
    private TextView? _textLabel;
    private IconView? _iconView;
    private Button? _closeButton;

    /// <summary>
    /// The nested initializers set Text and Icon on the views that Initialize already found in the
    /// constructor; they do not replace those views.
    /// </summary>
    public static HelpOverlay Create(Context context, string text, int iconResId) => new(context)
    {
        _textLabel = {
            Text = text
        },
        _iconView = {
            Icon = context.GetString(iconResId)
        }
    };

    protected HelpOverlay(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    public HelpOverlay(Context context) : base(context) => Initialize(context);
    public HelpOverlay(Context context, IAttributeSet? attrs) : base(context, attrs) => Initialize(context);
    public HelpOverlay(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Initialize(context);
    public HelpOverlay(Context context, IAttributeSet? attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) => Initialize(context);

    private void Initialize(Context context)
    {
        Inflate(context, Resource.Layout.help_info_overlay, this);
        Alpha = 0;
        // Starting transparent hides the overlay until ShowAsync runs. Being clickable makes it
        // consume taps instead of passing them to views beneath.
        Clickable = true;
        
        _textLabel = FindViewById<TextView>(Resource.Id.textLabel)!;
        _iconView = FindViewById<IconView>(Resource.Id.iconView)!;
        _closeButton = FindViewById<Button>(Resource.Id.closeButton)!;
        _iconView.SetIsAccessible(false);
        _closeButton.Click += HandleCloseButtonTap;
        _closeButton.Text = Translations.help_overlay_button_text;
        _closeButton.ApplyPrimaryColors();
        FindViewById<TextView>(Resource.Id.textTitle)!.Text = Translations.help_overlay_title;
        InitIconSize();
    }

    private void InitIconSize()
    {
        var parent = FindViewById(Resource.Id.parent)!;
        var scale = parent.Context!.Resources!.DisplayMetrics!.Density;
        // Posting defers the measurement until after layout, when parent.Height is known. Example
        // at density 2.0: a 300 px parent leaves 300 - 64 = 236 px, which is under the 400 px cap,
        // so the icon is 236 px.
        parent.Post(() =>
        {
            var availableHeight = parent.Height - (32 * scale); // Paddings
            _iconView!.IconSize = (int) System.Math.Min(availableHeight, 200 * scale);
        });
    }

    /// <summary>
    /// TrySetResult makes a second tap during the fade harmless, where setting an already completed
    /// task would throw.
    /// </summary>
    private void HandleCloseButtonTap(object? sender, EventArgs e) => Animate()!.Alpha(0f).SetListener(new AnimatorListener(onAnimationEnd: _ => _tcs!.TrySetResult(true)));

    private TaskCompletionSource<bool>? _tcs;

    public Task ShowAsync()
    {
        // Each call creates a new completion source, so the close button completes only the latest
        // ShowAsync task.
        _tcs = new TaskCompletionSource<bool>();
        
        TranslationY = 8 * Resources!.DisplayMetrics!.Density;
        // The overlay starts 8 dp low and rises while fading in. The listener is cleared so an
        // earlier close callback does not fire at the end of this animation.
        Animate()!.Alpha(1f).TranslationY(0f).SetListener(null);
        
        return _tcs.Task;
    }
    
    protected override void OnDetachedFromWindow()
    {
        base.OnDetachedFromWindow();
        _closeButton!.Click -= HandleCloseButtonTap;
    }
}

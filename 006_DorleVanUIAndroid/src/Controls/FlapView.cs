/*
 * Implements a collapsible panel: a title bar that stays visible, with a content view that slides
 * down beneath it when the title is tapped. The content slides back up when the title or the
 * dimmed background is tapped. While collapsed, the panel is shrunk to the flap_height dimension
 * and its content is translated up by its full height. Expanding first restores the height
 * recorded when the content was attached, then animates the content into place, with arrow
 * rotation, background dimming and panel alpha animated alongside. The ContentView setter needs
 * measured sizes, so it posts its work to run after layout.
 */
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Interpolator.View.Animation;
using DorleVan.UI.Android.ViewUtils;
using System;
using System.Reactive.Disposables;
using DorleVan.Shared.Utility;
using View = Android.Views.View;
using Color = Android.Graphics.Color;

namespace DorleVan.UI.Android.Controls;

public sealed class FlapView : RelativeLayout
{
    /// <summary>
    /// Collapsed height in pixels, read from the flap_height dimension resource.
    /// </summary>
    private int _flapHeight;
    private FastOutSlowInInterpolator? _interpolator;
    private View? _contentView;

    public FlapView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    public FlapView(Context context) : base(context) => Initialize(context);
    public FlapView(Context context, IAttributeSet? attrs) : base(context, attrs) => Initialize(context);
    public FlapView(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Initialize(context);
    public FlapView(Context context, IAttributeSet? attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) => Initialize(context);

    private void Initialize(Context? context)
    {
        _flapHeight = context!.Resources!.GetDimensionPixelSize(Resource.Dimension.flap_height);
        _interpolator = new FastOutSlowInInterpolator();
        Inflate(context, Resource.Layout.flap, this);
        Disposables = new CompositeDisposable();
        Alpha = 0.97f;
        
        InitTitleBackgroundView();
        InitTitleLabel();
        InitArrowIcon();
        InitBackgroundView();
        
        SetupAccessibility();
    }
    
    private View? _titleBackgroundView;

    private void InitTitleBackgroundView()
    {
        _titleBackgroundView = FindViewById<View>(Resource.Id.titleBackground)!;
        _titleBackgroundView.Click += HandleTitleLabelTapped;
    }
    
    private void HandleTitleLabelTapped(object? sender, EventArgs e)
    {
        // The panel counts as open only when the content sits at its resting offset and has a
        // measured height. Any other state, including content not yet laid out, opens it.
        if (_contentView!.TranslationY.NearlyEquals(0f) && _contentView.Height > 0)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public void Close()
    {
        // Closing fades the dim background out and turns the arrow back to 0°. It also restores
        // the 0.97 panel alpha over 500 ms after a 300 ms delay.
        _backgroundView!.Animate()!.Alpha(0f);
        _arrowIcon!.Animate()!.Rotation(0f).SetInterpolator(_interpolator);
        Animate()!.Alpha(0.97f).SetDuration(500).SetStartDelay(300);
        // The panel shrinks to the flap height only in the slide's end callback, so the content
        // stays visible while it moves up.
        _contentView!.Animate()!.TranslationY(-_contentView.Height).SetInterpolator(_interpolator)!.SetListener(new AnimatorListener(onAnimationEnd: _ => this.SetHeight(_flapHeight)));
    }

    private void Open()
    {
        // Height is restored before the slide, so the content has room to move into.
        this.SetHeight(_initialHeight);
        _backgroundView!.Animate()!.Alpha(0.5f);
        _arrowIcon!.Animate()!.Rotation(180f).SetInterpolator(_interpolator);
        Animate()!.Alpha(1f).SetDuration(100).SetStartDelay(0);
        // Clearing the listener is needed because a ViewPropertyAnimator keeps its listener across
        // animations. Without this, the end of the open slide would run Close's callback and
        // collapse the panel again.
        _contentView!.Animate()!.TranslationY(0f).SetInterpolator(_interpolator)!.SetListener(null);
    }

    private TextView? _titleLabel;

    private void InitTitleLabel()
    {
        _titleLabel = FindViewById<TextView>(Resource.Id.textTitle)!;
    }

    private IconView? _arrowIcon;

    private void InitArrowIcon()
    {
        _arrowIcon = FindViewById<IconView>(Resource.Id.iconArrow)!;
    }

    private View? _backgroundView;

    private void InitBackgroundView()
    {
        _backgroundView = FindViewById(Resource.Id.viewBackground)!;
        _backgroundView.Click += HandleBackgroundViewTapped;
    }

    private void SetupAccessibility()
    {
        _titleLabel!.SetIsAccessible(false);
        _backgroundView!.SetIsAccessible(false);
    }
    
    private void HandleBackgroundViewTapped(object? sender, EventArgs e) => Close();

    public override void SetBackgroundColor(Color color)
    {
        _titleBackgroundView!.SetBackgroundColor(DorleVan.UI.Resources.ColorsDictionary.FlapBackground);
    }

    /// <summary>
    /// Applies one color to both the title text and the arrow tint so they stay matched.
    /// </summary>
    public void SetTitleColor(Color color)
    {
        _titleLabel!.SetTextColor(color);
        _arrowIcon!.ImageTintList = ColorStateList.ValueOf(color);
    }

    public void SetAccessibilityHint(string? hint) => _titleBackgroundView!.SetAccessibilityHint(hint);

    public string? Title
    {
        get => _titleLabel!.Text;
        set => _titleLabel!.Text = value;
    }
    
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Disposables?.Dispose();
        if (_backgroundView != null)
        {
            _backgroundView.Click -= HandleBackgroundViewTapped;
        }
    }
    
    private int _initialHeight;
    
    public View? ContentView
    {
        set
        {
            // The old content is removed at once, while the new content is added in a posted
            // action that runs after layout, when Height is measured.
            if (_contentView != null) RemoveView(_contentView);
            Post(() =>
            {
                _contentView = value;
                var layoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                layoutParams.AddRule(LayoutRules.Below, Resource.Id.titleBackground);
                AddView(_contentView, layoutParams);
                // The title views are brought to the front so they are drawn above the content,
                // which is added after them.
                BringChildToFront(_titleBackgroundView);
                BringChildToFront(_titleLabel);
                BringChildToFront(_arrowIcon);
                // The expanded height is recorded the first time, and again whenever the panel is
                // taller than the flap. Example: a panel laid out at 600 px with a 100 px flap
                // records 600, pushes the content up by 600 px and shrinks the panel to 100 px,
                // which leaves it closed.
                if (_initialHeight == 0 || Height > _flapHeight) _initialHeight = Height;
                _contentView!.TranslationY = -_initialHeight;
                this.SetHeight(_flapHeight);
            });
        }
    }

    // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Global
    public CompositeDisposable? Disposables { get; private set; }
}

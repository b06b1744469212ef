/*
 * Builds a collapsible panel: a tappable title strip with an arrow, over content that slides down
 * when opened and back up when closed. Initialize inflates the flapView layout into this view and
 * wires the title and background taps. Assigning ContentView adds the content below the title,
 * records the full height once, hides the content by shifting it up, and shrinks the view to the
 * flap height. Open restores that height before sliding the content in. Close slides the content
 * out and shrinks the view only from the animator listener's callback.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Interpolator.View.Animation;
using DorleVan.UI.Droid.Resources;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using Resource = DorleVan.UI.Droid.Resource;

namespace DorleVan.UI.Droid.Controls
{
    public sealed class FlapView : RelativeLayout
    {
        /// <summary>
        /// Collapsed height in pixels, from the flapHeight dimension. Only the title strip fits in
        /// it.
        /// </summary>
        int _flapHeight;

        FastOutSlowInInterpolator _interpolator;
        View _contentView;
        View _titleBackgroundView;
        TextView _titleLabel;
        IconView _arrowIcon;

        View _backgroundView;
        /// <summary>
        /// Expanded height, taken from Height on the first ContentView assignment and kept
        /// afterwards; zero means not yet captured.
        /// </summary>
        int _initialHeight;

        public FlapView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public FlapView(Context context) : base(context) => Initialize(context);
        public FlapView(Context context, IAttributeSet attrs) : base(context, attrs) => Initialize(context);
        public FlapView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Initialize(context);
        public FlapView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) => Initialize(context);

        /// <summary>
        /// Every context constructor runs this, but the JNI handle constructor does not, so the
        /// child fields stay unset in that case.
        /// </summary>
        void Initialize(Context context) 
        {
            _flapHeight =
                context
                .Resources
                .GetDimensionPixelSize(Resource.Dimension.flapHeight);
            
            _interpolator = new FastOutSlowInInterpolator();
            
            View
                .Inflate(context, Resource.Layout.flapView, this);

            Disposables = new System.Reactive.Disposables.CompositeDisposable();

            Alpha = 0.97f;

            InitTitleBackgroundView();
            InitTitleLabel();
            InitArrowIcon();
            InitBackgroundView();
            SetupAccessibility();
        }

        void InitTitleBackgroundView() 
        {
            _titleBackgroundView = FindViewById(Resource.Id.flapView_titleBackgroundView);
            _titleBackgroundView.Click += HandleTitleLabelTapped;
        }

        void HandleTitleLabelTapped(object sender, EventArgs e)
        {
            // The panel counts as open only when the content sits at translation 0 and has a
            // height. Any other state, including content still mid-slide, opens it.
            if (_contentView.TranslationY.NearlyEquals(0) && _contentView.Height > 0)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        /// <summary>
        /// Slides the content up by its own height and turns the arrow back to 0 degrees. The
        /// panel's own alpha returns to 0.97 after a 300 ms delay.
        /// </summary>
        public void Close()
        {
            _backgroundView.Animate().Alpha(0);
            _arrowIcon.Animate().Rotation(0).SetInterpolator(_interpolator);
            
            Animate().Alpha(0.97f).SetDuration(500).SetStartDelay(300);
            // The listener callback calls SetHeight(_flapHeight), so the view keeps its full
            // height while the content is still sliding.
            _contentView.Animate().TranslationY(-_contentView.Height).SetInterpolator(_interpolator).SetListener(new AnimatorListener(null, (a) => this.SetHeight(_flapHeight), null, null));
        }

        void Open()
        {
            // Height is restored before the slide starts, so the content has room to show while it
            // moves down.
            this.SetHeight(_initialHeight);
            
            _backgroundView.Animate().Alpha(0.5f);
            _arrowIcon.Animate().Rotation(180).SetInterpolator(_interpolator);
            
            // SetStartDelay(0) is needed because the view's animator keeps settings from earlier
            // calls; otherwise the 300 ms delay from Close would carry over.
            Animate().Alpha(1).SetDuration(100).SetStartDelay(0);
            // Clearing the listener stops the collapse callback set by Close from also firing at
            // the end of this opening animation.
            _contentView.Animate().TranslationY(0).SetInterpolator(_interpolator).SetListener(null);
        }

        void InitTitleLabel()
        {
            _titleLabel = FindViewById<TextView>(Resource.Id.flapView_titleLabel);
        }

        void InitArrowIcon()
        {
            _arrowIcon = FindViewById<IconView>(Resource.Id.flapView_arrow);
        }

        void InitBackgroundView()
        {
            _backgroundView = FindViewById(Resource.Id.flapView_backgroundView);
            _backgroundView.Click += HandleBackgroundViewTapped;
        }

        void SetupAccessibility()
        {
            _titleLabel.SetIsAccessible(false);
            _backgroundView.SetIsAccessible(false);
        }

        void HandleBackgroundViewTapped(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Colours only the title strip, using ColorsDictionary.FlapBackground.
        /// </summary>
        public override void SetBackgroundColor(Color color)
        {
            _titleBackgroundView.SetBackgroundColor(ColorsDictionary.FlapBackground);
        }

        public void SetTitleColor(Color color)
        {
            _titleLabel.SetTextColor(color);
            // The arrow is tinted with the same colour as the title text.
            _arrowIcon.ImageTintList = Android.Content.Res.ColorStateList.ValueOf(color);
        }

        public void SetAccessibilityHint(string hint)
        {
            _titleBackgroundView.SetAccessibilityHint(hint);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Disposables may still be null if Dispose runs before Initialize.
            Disposables?.Dispose();

            if (_backgroundView != null)
            {
                _backgroundView.Click -= HandleBackgroundViewTapped;
            }
        }

        public View ContentView
        {
            set
            {
                if (_contentView != null)
                {
                    RemoveView(_contentView);
                }

                // The change is posted, so it runs later on the view's message queue; by then
                // Height can be read for the first capture of _initialHeight.
                Post(() =>
                {
                    _contentView = value;
                    LayoutParams lp = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                    lp.AddRule(LayoutRules.Below, Resource.Id.flapView_titleBackgroundView);
                    AddView(_contentView, lp);

                    // The title strip, label and arrow are raised again so the newly added content
                    // doesn't cover them.
                    BringChildToFront(_titleBackgroundView);
                    BringChildToFront(_titleLabel);
                    BringChildToFront(_arrowIcon);

                    if (_initialHeight == 0)
                    {
                        _initialHeight = Height;
                    }
                    // Shifts the content up by the full expanded height, so it starts hidden and
                    // Open can slide it down to 0.
                    _contentView.TranslationY = -_initialHeight;
                    this.SetHeight(_flapHeight);
                });
            }
        }

        public System.Reactive.Disposables.CompositeDisposable Disposables { get; private set; }
    }
}

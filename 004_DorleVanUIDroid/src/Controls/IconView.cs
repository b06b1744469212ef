/*
 * Displays an SVG icon looked up by name, reloading whenever the name or size changes. Icon and
 * IconSize write into two BehaviorSubjects; one Rx pipeline joins them, drops empty names, waits
 * 10 ms on the main thread scheduler and hands the pair to FFImageLoading, which renders the
 * compiled SVG into this view. The XML attributes icon and iconSize feed the same subjects.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using FFImageLoading;
using FFImageLoading.Svg.Platform;
using FFImageLoading.Work;
using ReactiveUI;

namespace DorleVan.UI.Droid.Controls
{
    public class IconView : ImageView
    {
        /// <summary>
        /// Used both as the starting size and as the fallback for the iconSize attribute, which is
        /// read in pixels.
        /// </summary>
        private const int DEFAULT_ICON_SIZE = 20;

        private CompositeDisposable _disposables;
        private BehaviorSubject<string> _iconSubject;
        private BehaviorSubject<int> _iconSizeSubject;

        public IconView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public IconView(Context context) : base(context)
        {
            Initialize(context);
        }

        public IconView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public IconView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs);
        }

        private void Initialize(Context context, IAttributeSet attrs = null)
        {
            _disposables = new CompositeDisposable();
            _iconSubject = new BehaviorSubject<string>("");
            _iconSizeSubject = new BehaviorSubject<int>(DEFAULT_ICON_SIZE);

            SetScaleType(ScaleType.Center);

            // Attributes are pushed before the pipeline subscribes. BehaviorSubject replays its
            // latest value, so an icon set from XML is still loaded once the subscription starts.
            InitAttributeSetIfAllowed(context, attrs);

            // DoWhere receives the empty check and a SetImageBitmapClean(null) call, and the
            // following Where keeps empty names away from the loader. CombineLatest waits until
            // both subjects have a value and then pairs the latest of each. The 10 ms Throttle
            // means that setting Icon and then IconSize right away triggers one load with both
            // values, not two.
            _iconSubject
                .DoWhere(string.IsNullOrEmpty, _ => this.SetImageBitmapClean(null))
                .Where(x => !string.IsNullOrEmpty(x))
                .CombineLatest(_iconSizeSubject, (icon, size) => new { icon, size })
                .Throttle(TimeSpan.FromMilliseconds(10), RxApp.MainThreadScheduler)
                .Subscribe(x => TryLoadIcon(x.icon, x.size))
                .DisposeWith(_disposables);
        }

        private void InitAttributeSetIfAllowed(Context context, IAttributeSet attrs)
        {
            if (attrs != null)
            {
                InitAttributeSet(context, attrs);
            }
        }

        private void InitAttributeSet(Context context, IAttributeSet attrs)
        {
            TypedArray styleAttributes = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.IconView, 0, 0);

            try
            {
                Icon = styleAttributes.GetString(Resource.Styleable.IconView_icon);
                IconSize = styleAttributes.GetDimensionPixelSize(Resource.Styleable.IconView_iconSize, DEFAULT_ICON_SIZE);
            }
            finally
            {
                styleAttributes.Recycle();
            }
        }

        /// <summary>
        /// Any exception from loading is discarded here, so it doesn't escape into the Rx
        /// subscription.
        /// </summary>
        private void TryLoadIcon(string icon, int size)
        {
            try
            {
                LoadIcon(icon, size);
            }
            catch (Exception)
            {
            }
        }

        private void LoadIcon(string icon, int size)
        {
            // The name gets ".svg" appended. SvgDataResolver(0, size, false) renders the SVG at a
            // height of size pixels, with the width following the image's own ratio.
            ImageService.Instance
                .LoadCompiledResource(icon + ".svg")
                .WithCustomDataResolver(new SvgDataResolver(0, size, false))
                .Into(this);
        }

        public void StartRotateAnimation()
        {
            var rotateAnimation = AnimationUtils.LoadAnimation(Context, Resource.Animation.rotate);
            StartAnimation(rotateAnimation);
        }

        public void StopRotateAnimation()
        {
            ClearAnimation();
        }

        /// <summary>
        /// Disposing _disposables ends the icon subscription, so later Icon or IconSize changes
        /// load nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _disposables?.Dispose();
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                // A disabled icon is drawn at half opacity.
                Alpha = value ? 1 : 0.5f;
            }
        }

        /// <summary>
        /// The getter returns the last value pushed, even before any load has finished. The JNI
        /// handle constructor leaves the subjects null.
        /// </summary>
        public string Icon
        {
            get => _iconSubject.Value;
            set => _iconSubject.OnNext(value);
        }

        public int IconSize
        {
            get => _iconSizeSubject.Value;
            set => _iconSizeSubject.OnNext(value);
        }
    }
}

/*
 * Displays a named SVG icon, loaded through FFImageLoading at a chosen size. Icon and IconSize are
 * held in two BehaviorSubjects that feed a single Rx pipeline. That pipeline clears the image when
 * the icon is empty. Otherwise it combines the latest icon and size, waits for a short quiet
 * period and loads the result on the main thread. The subscription lives in a CompositeDisposable
 * that Dispose releases.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Svg.Platform;
using Genesis.Logging;
using View = Android.Views.View;
using DorleVan.UI.Android.ViewUtils;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using FFImageLoading.Maui;
using ReactiveUI;

namespace DorleVan.UI.Android.Controls;

public class IconView : ImageView
{
    private CompositeDisposable? _disposables;
    private BehaviorSubject<string?>? _iconSubject;
    private BehaviorSubject<int>? _iconSizeSubject;

    public IconView(nint handle, JniHandleOwnership ownership) : base(handle, ownership) { }
    public IconView(Context context) : base(context) => Initialize(context);
    public IconView(Context context, IAttributeSet attrs) : base(context, attrs) => Initialize(context, attrs);
    public IconView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) => Initialize(context, attrs);
    
    private void Initialize(Context context, IAttributeSet? attrs = null)
    {
        // Defaults are an empty icon and a size of 20 px until attributes or setters change them.
        _disposables = [];
        _iconSubject = new BehaviorSubject<string?>("");
        _iconSizeSubject = new BehaviorSubject<int>(20);
        SetScaleType(ScaleType.Center);
        
        // XML values are pushed before the pipeline subscribes; the BehaviorSubjects replay their
        // latest values, so those values are still loaded.
        InitAttributeSetIfAllowed(context, attrs);
        
        // Example: setting Icon to "home" and then IconSize to 32 within 10 ms gives one load of
        // home.svg at 32 instead of two. A null or empty icon clears the image and never reaches
        // the loader.
        _iconSubject
            .DoWhere(_ => string.IsNullOrEmpty(_), _ => this.SetImageBitmapClean(null))
            .Where(x => !string.IsNullOrEmpty(x))
            .CombineLatest(_iconSizeSubject, (icon, size) => new { icon, size })
            .Throttle(TimeSpan.FromMilliseconds(10), RxApp.MainThreadScheduler)
            .Subscribe(x => TryLoadIcon(x.icon, x.size))
            .DisposeWith(_disposables);
    }

    private void InitAttributeSetIfAllowed(Context context, IAttributeSet? attrs = null)
    {
        if (attrs != null)
        {
            InitAttributeSet(context, attrs);
        }
    }

    private void InitAttributeSet(Context context, IAttributeSet attrs)
    {
        var attributesArray = context.Theme!.ObtainStyledAttributes(attrs, Resource.Styleable.IconView, 0, 0)!;
        try
        {
            Icon = attributesArray.GetString(Resource.Styleable.IconView_icon);
            IconSize = attributesArray.GetDimensionPixelSize(Resource.Styleable.IconView_iconSize, 20);
        }
        finally
        {
            attributesArray.Recycle();
        }
    }

    private void TryLoadIcon(string? icon, int size)
    {
        try
        {
            LoadIcon(icon!, size);
        }
        catch (Exception ex)
        {
            // Load failures are logged as warnings and swallowed, so a bad icon name does not
            // throw out of the subscription callback.
            LoggerService.Current.GetLogger("IconView").Warn(ex, "Exception caught when loading icon: ");
        }
    }

    private void LoadIcon(string icon, int size)
    {
        // The icon name maps to a compiled resource named "<icon>.svg", and the size is handed to
        // the SVG resolver.
        ImageService.Instance.LoadCompiledResource($"{icon}.svg").WithCustomDataResolver(new SvgDataResolver<ImageView>(ImageService.Instance, 0, size))
            .Into(this, ImageService.Instance);
    }
    
    public void StartRotateAnimation()
    {
        var animation = AnimationUtils.LoadAnimation(Context, Resource.Animation.rotate_clockwise)!;
        StartAnimation(animation);
    }

    public void StopRotateAnimation() => ClearAnimation();
    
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
            // Disabled icons are drawn at half opacity.
            Alpha = value ? 1f : 0.5f;
        }
    }

    public string? Icon
    {
        // Returns the subject's latest value, which may not be on screen yet while the 10 ms
        // throttle is pending.
        get => _iconSubject!.Value;
        set => _iconSubject!.OnNext(value);
    }

    public int IconSize
    {
        get => _iconSizeSubject!.Value;
        set => _iconSizeSubject!.OnNext(value);
    }
}

/*
 * Shows a PDF page as one bitmap drawn by a page handler, chosen from the view model's single- or
 * double-page flag, with a full-size patch image view layered over the page. OnLoadView records
 * the screen width and adds the patch view, which starts invisible and is hidden again whenever
 * the photo view's matrix changes or a scale gesture begins. The handler is created on the main
 * scheduler before the base attach logic runs, so page drawing can reach it. On dispose the
 * handler is closed and disposed on a background task.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DorleVan.Models.Editions.Pages;
using DorleVan.UI.Droid.ViewUtils.PDF;
using DorleVan.UI.Utils;
using XamarinAndroidPhotoViewer;
#nullable enable

namespace DorleVan.UI.Droid
{
    public class PDFPageFragment : PageFragment
    {
        private IDisposable? _patchDisposable;
        private BasePDFPageHandler? _pdfPageHandler;
        private ImageView? PatchImageView { get; set; }
        private int _screenWidth;

        public static new PageFragment InstantiateWithPages(Context context, Page[] pages)
        {
            return InstantiateWithPages(context, pages, Java.Lang.Class.FromType(typeof(PDFPageFragment)).Name);
        }

        public PDFPageFragment()
        {
        }

        public PDFPageFragment(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);
            InitScreenWidth();
            InitPatchImageView();
            // AddView puts the patch view on top of the layout's children, so the hotzones are
            // raised again to stay above it and keep receiving touches.
            Layout!.BringChildToFront(HotzonesContainerView);
        }

        private void InitScreenWidth()
        {
            _screenWidth = _displayMetrics.WidthPixels;
        }

        private void InitPatchImageView()
        {
            PatchImageView = new ImageView(Layout!.Context);
            PatchImageView!.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            PatchImageView.Visibility = ViewStates.Invisible;
            // A top-left pivot makes any scaling of the patch grow from the page origin rather
            // than from the view's centre.
            PatchImageView.PivotX = 0f;
            PatchImageView.PivotY = 0f;
            Layout.AddView(PatchImageView);
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // The handler is created before base.OnViewModelAttached runs inside the same
            // scheduled action, so attach logic that draws the page finds _pdfPageHandler set.
            Schedulers.MainScheduler.Schedule(() =>
            {
                TryHandleViewModelAttached(disposables);
                base.OnViewModelAttached(disposables);
            });
        }

        private void TryHandleViewModelAttached(CompositeDisposable disposables)
        {
            // Any exception from creating the handler or subscribing is swallowed, so the base
            // attach still runs afterwards.
            try
            {
                InitPDFPageHandler();
                InitMatrixChangedObserver(disposables);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void InitPDFPageHandler()
        {
            if (ViewModel!.IsSinglePage)
            {
                _pdfPageHandler = new SinglePDFPageHandler();
            }
            else
            {
                _pdfPageHandler = new DoublePDFPageHandler();
            }
        }

        private void InitMatrixChangedObserver(CompositeDisposable disposables)
        {
            Observable
                .FromEventPattern<PhotoViewAttacher.MatrixChangedEventArgs>(EntireImageView, "MatrixChanged")
                .SubscribeSafe(_ =>
                {
                    // Any zoom or pan leaves a shown patch out of step with the page beneath it,
                    // so the patch is hidden until one is drawn for the new matrix.
                    PatchImageView!.Visibility = ViewStates.Invisible;
                }).DisposeWith(disposables);
        }

        protected override Bitmap? GetEntirePageImage(IList<string> pagePaths)
        {
            // The entire page is rendered at the screen width in pixels, captured once in
            // OnLoadView.
            return _pdfPageHandler!.DrawEntirePage(pagePaths, _screenWidth);
        }

        protected override void HandleScaleBegin(PhotoViewAttacher.ScaleStateChangedEventArgs args)
        {
            base.HandleScaleBegin(args);
            PatchImageView!.Visibility = ViewStates.Invisible;
        }

        private Bitmap? GetPatchedPageBitmap(IList<string> pagePaths, PhotoViewAttacher.ScaleStateChangedEventArgs args)
        {
            // The photo view's translation is negated and truncated to whole pixels, so X = -120.7
            // is passed as a horizontal offset of 120.
            return _pdfPageHandler!.DrawPatchedPage(pagePaths, PatchImageView!.Width, PatchImageView!.Height,
                GetAdaptedScale(args.Scale), (int)-args.X, (int)-args.Y, _displayMetrics.Density);
        }

        /// <summary>
        /// The scale is reduced by the share of the view taken up by the page's margins on its
        /// shorter side, for example a width of 1080, a left offset of 40 and scale 2 give (1080 -
        /// 80) / 1080 * 2 ≈ 1.85.
        /// </summary>
        private float GetAdaptedScale(float scale)
        {
            var patchPageWidth = PatchImageView!.Width;
            var patchPageHeight = PatchImageView!.Height;
            // In landscape, height is the shorter side, so the top offset is used instead of the
            // left one.
            if (patchPageWidth > patchPageHeight)
            {
                return (patchPageHeight - _entireImageTopOffset * 2f) / patchPageHeight * scale;
            }

            return (patchPageWidth - _entireImageLeftOffset * 2f) / patchPageWidth * scale;
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            // Clears the patch bitmap when the fragment is destroyed.
            PatchImageView?.SetImageBitmapClean(null);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Cleanup runs on the thread pool so closing the handler does not block the
                // disposing thread; Close is called before Dispose.
                Task.Run(() =>
                {
                    _patchDisposable?.Dispose();
                    _pdfPageHandler?.Close();
                    _pdfPageHandler?.Dispose();
                });
            }
        }
    }
}

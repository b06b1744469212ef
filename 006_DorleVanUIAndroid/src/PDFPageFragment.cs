/*
 * Renders PDF edition pages as bitmaps for a page fragment, adding an overlay "patch" image view
 * above the zoomable page image. Once the view model is attached, it picks a single- or
 * double-page handler on the main scheduler. That handler then draws the entire page at screen
 * width, and can draw a patched region from the scale event's scale and offsets. Any pan, zoom or
 * scale start hides the patch overlay. On disposal, the handler is closed and disposed on a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using FFImageLoading.Extensions;
using Genesis.Logging;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Utils;
using DorleVan.UI.Android.ViewUtils.PDF;
using DorleVan.UI.Android.Views;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Graphics;
using ReactiveUI;

namespace DorleVan.UI.Android
{
    public class PDFPageFragment : PageFragment
    {
        /// <summary>
        /// Released on a background task in Dispose, together with the page handler.
        /// </summary>
        private IDisposable _patchDisposable;

        /// <summary>
        /// Null until the view model is attached, so GetEntirePageImage relies on attachment having
        /// run InitPDFPageHandler first.
        /// </summary>
        private BasePDFPageHandler _pdfPageHandler;
        /// <summary>
        /// Screen width in pixels, cached when the view loads and used as the target width for the
        /// entire-page bitmap.
        /// </summary>
        private int _screenWidth;

        public static PageFragment InstantiateWithPages(global::Android.Content.Context context, Page[] pages)
        {
            return InstantiateWithPages(context, pages, Java.Lang.Class.FromType(typeof(PDFPageFragment)).Name);
        }
        
        private ImageView PatchImageView { get; set; }

        public PDFPageFragment()
        {
        }

        public PDFPageFragment(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            // The base builds Layout and HotzonesContainerView first; the patch view is added
            // after them and would cover the hotzones if they were not brought back to the front.
            base.OnLoadView(disposables);
            InitScreenWidth();
            InitPatchImageView();
            Layout.BringChildToFront(HotzonesContainerView);
        }

        private void InitScreenWidth()
        {
            _screenWidth = _displayMetrics.WidthPixels;
        }
       
        private void InitPatchImageView()
        {
            // Fills the layout and starts invisible, with its pivot at the top-left corner so any
            // scaling of it grows from the origin.
            PatchImageView = new ImageView(Layout.Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                Visibility = ViewStates.Invisible,
                PivotX = 0,
                PivotY = 0
            };
            Layout.AddView(PatchImageView);
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // The handler and matrix observer are set up inside the same scheduled action, just
            // before the base attachment handling runs.
            Shared.Utils.Schedulers.MainScheduler.Schedule(() =>
            {
                TryHandleViewModelAttached(disposables);
                base.OnViewModelAttached(disposables);
            });
        }
        
        private void TryHandleViewModelAttached(CompositeDisposable disposables)
        {
            // Failures are only logged as warnings, and the base attachment still runs afterwards,
            // so _pdfPageHandler can stay null.
            try
            {
                InitPDFPageHandler();
                InitMatrixChangedObserver(disposables);
            }
            catch (Exception ex)
            {
                LoggerService.Current.GetLogger(nameof(PDFPageFragment)).Warn(ex, "Exception caught after viewmodel attached: ");
            }
        }

        private void InitPDFPageHandler()
        {
            if (ViewModel.IsSinglePage)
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
            // Any change to the entire image's zoom or pan matrix hides the patch, since its drawn
            // region no longer lines up with the page.
            Observable.FromEventPattern<XamarinAndroidPhotoViewer.PhotoViewAttacher.MatrixChangedEventArgs>(EntireImageView, nameof(EntireImageView.MatrixChanged))
                .SubscribeSafe(_ =>
                {
                    PatchImageView.Visibility = ViewStates.Invisible;
                })
                .DisposeWith(disposables);
        }

        protected override Bitmap GetEntirePageImage(IList<string> pagePaths)
        {
            return _pdfPageHandler.DrawEntirePage(pagePaths, _screenWidth);
        }

        protected override void HandleScaleBegin(XamarinAndroidPhotoViewer.PhotoViewAttacher.ScaleStateChangedEventArgs args)
        {
            base.HandleScaleBegin(args);
            PatchImageView.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// The scale event's X and Y are negated and truncated to ints before being passed as the
        /// patch offsets.
        /// </summary>
        private Bitmap GetPatchedPageBitmap(IList<string> pagePaths, XamarinAndroidPhotoViewer.PhotoViewAttacher.ScaleStateChangedEventArgs args)
        {
            return _pdfPageHandler.DrawPatchedPage(pagePaths,
                PatchImageView.Width, PatchImageView.Height,
                GetAdaptedScale(args.Scale),
                (int)-args.X, (int)-args.Y,
                _displayMetrics.Density);
        }

        /// <summary>
        /// Reduces the zoom scale by the share of the patch view left after subtracting the page
        /// margins on the shorter axis; e.g. 1000x800 is landscape, and with a top offset of 50 it
        /// gives (800 - 100) / 800 * 2 = 1.75 for a scale of 2.
        /// </summary>
        private float GetAdaptedScale(float scale)
        {
            int patchImageWidth = PatchImageView.Width;
            int patchImageHeight = PatchImageView.Height;
            
            var isLandscape = patchImageWidth > patchImageHeight;

            if (isLandscape)
            {
                return (patchImageHeight - _entireImageTopOffset * 2) / (float)patchImageHeight * scale;
            }
            return (patchImageWidth - _entireImageLeftOffset * 2) / (float)patchImageWidth * scale;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Drops the patch bitmap after the base teardown so the image view no longer holds it.
            PatchImageView?.SetImageBitmapClean(null);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Closing and disposing run off the calling thread; the handler is closed before
                // it is disposed.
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

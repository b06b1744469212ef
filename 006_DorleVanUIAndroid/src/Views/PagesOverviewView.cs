/*
 * Shows a cover's pages as a grid in a RecyclerView, topped by a full-width blurred cover header.
 * The view model is built from the Cover's id. Once the view loads, it sets up the adapter stack
 * and rebuilds the header whenever colors change. It then binds the view model's page list, minus
 * its first entry, to the inner adapter and reports clicks back as page indexes. Indexes are
 * offset throughout: the header stands for view-model index 0, and every grid item sits one below
 * its view-model index. Cover must be set before the view model is created, because creating it
 * and building the header both read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Genesis.Logging;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Adapters;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using ReactiveUI;
using SubscribeSafeExtensions = System.SubscribeSafeExtensions;

namespace DorleVan.UI.Android.Views
{
    public class PagesOverviewView : FrameLayoutBase<IPagesViewModel>
    {
        private PagesRecyclerAdapter _adapter = null!;
        private WrapXAdapter _wrapAdapter = null!;
        private GridLayoutManager _gridLayoutManager = null!;
        private SpacingItemDecoration _itemDecoration = null!;
        private BlurredImageSectionView _headerView = null!;

        public PagesOverviewView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public PagesOverviewView(Context context) : base(context, true)
        {
            Initialize(context);
        }

        public PagesOverviewView(Context context, IAttributeSet? attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public PagesOverviewView(Context context, IAttributeSet? attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Set by the caller and read when the view model is created and each time the header is
        /// built.
        /// </summary>
        public Cover Cover { private get; set; } = null!;
        
        private void Initialize(Context context)
        {
            Inflate(context, Resource.Layout.pages_overview_view, this);
        }

        protected override IPagesViewModel CreateViewModel()
        {
            using (var perf = LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(PagesViewModel).FullName}"))
            {
                return new PagesViewModel(Cover.Id);
            }
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            InitRecyclerView();
            InitColors(disposables);
        }

        private void InitRecyclerView()
        {
            // The column count comes from resources, so it can differ per configuration and is
            // read again in OnConfigurationChanged.
            var columnCount = Resources!.GetInteger(Resource.Integer.pages_columncount);
            var spacing = (int)Resources.GetDimension(Resource.Dimension.editions_spacing);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.rvPages)!;

            _adapter = new PagesRecyclerAdapter(Context!, columnCount);
            // The wrapping adapter holds the header in front of the page items, so the inner
            // adapter only ever sees pages.
            _wrapAdapter = new WrapXAdapter(_adapter, recyclerView);
            _headerView = BlurredImageSectionView.Create(Context!, BlurredImageItem.From(Cover))!;
            _wrapAdapter.AddHeader(_headerView);
            _gridLayoutManager = new GridLayoutManager(Context, columnCount);
            // Position 0 is the header and takes every column, and each other position takes one
            // cell. With 3 columns the header fills the first row and pages follow three per row.
            _gridLayoutManager.SetSpanSizeLookup(new GridSpanSizeLookup(x => x == 0 ? columnCount : 1));
            // The decoration is told about the header so its spacing is computed for the page
            // cells.
            _itemDecoration = new SpacingItemDecoration.Builder(columnCount).HasHeader(true).Spacing(spacing).IncludeEdge(true).Build();
            recyclerView.SetAdapter(_wrapAdapter);
            recyclerView.SetLayoutManager(_gridLayoutManager);
            recyclerView.AddItemDecoration(_itemDecoration);
        }

        private void InitColors(CompositeDisposable disposables)
        {
            ColorsDictionary.ColorChangedSignals
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    // The old header is removed before a new one is added so the wrapper keeps a
                    // single header, then the whole list is rebound.
                    _wrapAdapter.RemoveHeader(_headerView, false);
                    _headerView = BlurredImageSectionView.Create(Context!, BlurredImageItem.From(Cover))!;
                    _wrapAdapter.AddHeader(_headerView);
                    _wrapAdapter.NotifyDataSetChanged();
                })
                .DisposeWith(disposables);
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            Schedulers.BindingScheduler.Schedule(() =>
            {
                // The first page is dropped because the header stands for it, which keeps the
                // inner adapter's indexes one below the view model's.
                this.WhenAnyValue(x => x.ViewModel.Pages)
                    .Select(x => x.Skip(1).ToList())
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetPages)
                    .DisposeWith(disposables);
            });
        }

        private void SetPages(IList<Page> pages)
        {
            _adapter.Items = pages;
        }

        protected override void OnViewModelActivated(CompositeDisposable disposables)
        {
            Schedulers.MainScheduler.Schedule(() =>
            {
                // Clicks become page indexes that the view model consumes until the activation
                // disposables are released.
                ViewModel.SetClickedPageIndexes(GetClickedPageIndexes())
                    .DisposeWith(disposables);
            });
            Schedulers.BindingScheduler.Schedule(() =>
            {
                this.WhenAnyObservable(x => x.ViewModel.ItemAtIndexToReload)
                    .Select(x => x - 1)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(_adapter.NotifyItemChanged)
                    .DisposeWith(disposables);
            });
        }

        private IObservable<int> GetClickedPageIndexes()
        {
            // Grid clicks are shifted up by one and header clicks report 0, matching the view
            // model's indexing. For example, clicked position 2 becomes page index 3.
            return Observable.Merge(_wrapAdapter.ClickedPosition.Select(x => x + 1), _headerView.Events().Click.Select(_ => 0));
        }

        protected override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            var columnCount = Resources!.GetInteger(Resource.Integer.pages_columncount);
            // The span count, the span lookup, the decoration and the adapter all depend on the
            // column count, so all are updated and the list is rebound. The lookup is recreated so
            // that it captures the new count.
            _gridLayoutManager.SpanCount = columnCount;
            _gridLayoutManager.SetSpanSizeLookup(new GridSpanSizeLookup(x => x == 0 ? columnCount : 1));
            _itemDecoration.SpanCount = columnCount;
            _adapter.ColumnsCount = columnCount;
            _adapter.NotifyDataSetChanged();
        }
    }
}

/*
 * Builds the kiosk file list page: one category selector, created from the category id passed in,
 * is shared by the view model and by the filter view placed inside a flap. On activation the page
 * subscribes to display changes to set the grid's column count. It also adds or removes the filter
 * flap as the view model's ShowsFilterFlapView flag changes, keeps the flap title in step with the
 * current category, ends refresh indicators when either fetch command changes state, and
 * re-applies theme colours on every colour change signal.
 */
using DorleVan;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using Genesis.Logging;
using DorleVan.Shared.Models.Categories;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using DevExpress.Maui.CollectionView;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using DorleVan.UI.Resources;

namespace DorleVan.Shared.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class KioskFilesView
{
    private IKioskFileCategorySelector _categorySelector;
    private KioskFilesFilterView FilterView { get; set; }
    private FlapView FilterFlapView { get; set; }

    public KioskFilesView(long categoryId)
    {
        // CreateViewModel reads _categorySelector, so the selector is set before any other
        // initialisation step.
        InitCategorySelector(categoryId);
            
        InitializeComponent();
        InitializeViewModel();
            
        // Sets the column count once at construction; OnActivated sets it again and then follows
        // display changes.
        ApplyCollectionViewItemSpan();

        this.WhenActivated(OnActivated);
    }

    private void InitCategorySelector(long categoryId)
    {
        _categorySelector = new KioskFileCategorySelector(categoryId);
    }
        
    protected override IKioskFilesViewModel CreateViewModel() =>
        new KioskFilesViewModel(_categorySelector);

    /// <summary>
    /// Exceptions from adding or removing the flap are logged as warnings here, so they do not
    /// reach the subscription that calls this method.
    /// </summary>
    private void TryHandleFilterFlapViewVisibility(bool isVisible)
    {
        try
        {
            HandleFilterFlapViewVisibility(isVisible);
        }
        catch (Exception exception)
        {
            LoggerService.Current.GetLogger(nameof(KioskFilesView)).Warn(exception, "Exception caught when handling filter flap view: ");
        }
    }
        
    private void HandleFilterFlapViewVisibility(bool isVisible)
    {
        if (isVisible)
        {
            AddFilterFlapView();
        }
        else
        {
            RemoveFilterFlapView();
        }
    }

    private void AddFilterFlapView()
    {
        // Returns early only while the current flap is still attached; after a removal, a new
        // filter view and flap are built.
        if (FilterFlapView != null && Container.Children.Contains(FilterFlapView))
        {
            return;
        }

        FilterView = new KioskFilesFilterView(_categorySelector);

        FilterFlapView = new FlapView
        {
            Margin = new Thickness(
                0, 
                DeviceInfo.Platform == DevicePlatform.iOS ? DimensionsDictionary.Instance.HeightMainTabs : 0,
                0,
                0),
            VerticalOptions = LayoutOptions.Start,
            TitleColor = ColorsDictionary.FlapText,
                    BackgroundColor = ColorsDictionary.FlapBackground,
            ContentView = FilterView,
            Title = ViewModel?.CurrentCategory?.Title?.ToUpper()
        };
            
        // Touching the background or reaching the last node both close the flap;
        // RemoveFilterFlapView detaches these handlers.
        FilterView.BackgroundTouched += CloseFilterFlapView;
        FilterView.LastNodeReached += CloseFilterFlapView;
        
        FilterFlapView.SetAccessibilityHint(Translations.acc_hint_category_filter);
        FilterFlapView.AutomationId = nameof(FilterFlapView);
            
        Container.Children.Add(FilterFlapView);
    }

        
    private void RemoveFilterFlapView()
    {
        FilterView.BackgroundTouched -= CloseFilterFlapView;
        FilterView.LastNodeReached -= CloseFilterFlapView;
            
        // FilterFlapView keeps its reference after removal, so the title subscription in
        // OnActivated can still update it.
        Container.Children.Remove(FilterFlapView);
    }
        
    /// <summary>
    /// The optional parameters let this method serve both as an event handler and as a direct call;
    /// the close task is not awaited.
    /// </summary>
    private void CloseFilterFlapView(object? sender = null, EventArgs e = null)
    {
        FilterFlapView.CloseAsync().Ignore();
    }
        
    private void ApplyCollectionViewItemSpan(object? sender = null, DisplayInfoChangedEventArgs args = null)
    {
        // Phones get 1 column; on other devices portrait gives 2 and any other orientation gives
        // 3, so a tablet in landscape shows 3.
        CollectionView.ItemSpanCount = DeviceInfo.Idiom == DeviceIdiom.Phone ? 1
            : DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? 2 : 3;
    }
    
    private void OnActivated(CompositeDisposable disposables)
    {
        ApplyCollectionViewItemSpan();
        DeviceDisplay.MainDisplayInfoChanged += ApplyCollectionViewItemSpan;
        // The handler is detached when the activation disposables are disposed, so display events
        // stop updating the page once it is deactivated.
        Disposable.Create(() => DeviceDisplay.MainDisplayInfoChanged -= ApplyCollectionViewItemSpan)
            .DisposeWith(disposables);
        
        this.WhenAnyValue(x => x.ViewModel.ShowsFilterFlapView)
            .ObserveOn(Schedulers.MainScheduler)
            .SubscribeSafe(TryHandleFilterFlapViewVisibility)
            .DisposeWith(disposables);
        
        this.WhenAnyValue(x => x.ViewModel.CurrentCategory, x => x.ViewModel.ShowsFilterFlapView)
            .Where(x => x.Item1 != null && x.Item2 && FilterFlapView != null)
            .ObserveOn(Schedulers.MainScheduler)
            .Do(x => FilterFlapView.Title = x.Item1.Title?.ToUpper())
            .Do(x => FilterFlapView.SetAccessibilityLabel(Translations.acc_label_category_filter.WithParams(x.Item1.Name)))
            .SubscribeSafe()
            .DisposeWith(disposables);
            
        // Each value emitted by either IsExecuting stream turns both refresh indicators off.
        this.WhenAnyObservable(
                x => x.ViewModel.FetchTORDENIADataCommand.IsExecuting,
                x => x.ViewModel.FetchNextKioskFilesPageCommand.IsExecuting)
            .ObserveOn(Schedulers.MainScheduler)
            .Do(_ => RefreshView.IsRefreshing = false)
            .Do(_ => CollectionView.IsRefreshing = false)
            .SubscribeSafe()
            .DisposeWith(disposables);
            
        ColorsDictionary.ColorChangedSignals
            .StartWith(Unit.Default)
            .ObserveOn(Schedulers.MainScheduler)
            .SubscribeSafe(_ =>
            {
                var buttonTextColor = ColorsDictionary.ButtonPrimaryText;
                var buttonBackgroundColor = ColorsDictionary.ButtonPrimaryBackground;
                
                ProgressIndicator.Color = buttonTextColor;
                ProgressIndicator.BackgroundColor = buttonBackgroundColor;
                RefreshView.RefreshColor = buttonTextColor;
                RefreshView.BackgroundColor = buttonBackgroundColor;
                CollectionView.BackgroundColor = ColorsDictionary.KioskBackground;
                NoKioskFilesAvailableLabel.TextColor = ColorsDictionary.KioskText;
                    
                // The flap only exists after it has first been shown, so its colours are updated
                // only when it is present.
                if (FilterFlapView != null)
                {
                    FilterFlapView.TitleColor = ColorsDictionary.FlapText;
                    FilterFlapView.BackgroundColor = ColorsDictionary.FlapBackground;
                }
            })
            .DisposeWith(disposables);
    }
}

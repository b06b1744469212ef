/*
 * Code-behind for a Xamarin.Forms page that shows kiosk files in a grid and wires reactive
 * bindings from the view model when the page activates. On activation it binds the item list, adds
 * or removes a filter flap panel as the view model's flag changes, and keeps the flap title and
 * accessibility label in step with the current category. It also attaches the refresh command and
 * reapplies theme colours on every colour change. The flap and its filter view are kept in two
 * properties that the add, remove and close methods share. The grid's column count follows device
 * idiom and orientation while the page is visible.
 */
using System;
using System.Reactive;
using DorleVan.UI.Utils;
using DorleVan.Contracts.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using ReactiveUI;
using System.Reactive.Disposables;
using DorleVan.UI.Controls;
using DorleVan.UI.Resources;
using DorleVan.Models.Categories;
using DorleVan.UI.Extensions;
using DorleVan.Localization;
using DorleVan.Utility;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskFilesPage
    {
        public KioskFilesPage()
        {
            InitializeComponent();
            InitializeViewModel();

            // Every subscription below is added to disposables, so it ends when the page
            // deactivates and is made again on the next activation.
            this.WhenActivated(disposables =>
            {
                // WhereNotNull stops a null list from clearing items already shown.
                this.WhenAnyValue(x => x.ViewModel.KioskFileItemViewModels)
                    .WhereNotNull()
                    .ObserveOn(Schedulers.MainScheduler)
                    .BindTo(this, x => x.CollectionView.ItemsSource)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsFilterFlapView)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(TryHandleFilterFlapViewVisibility)
                    .DisposeWith(disposables);

                // Fires when either value changes, but only acts while a category is set and the
                // flap is shown and exists, since the visibility subscription creates the flap.
                this.WhenAnyValue(x => x.ViewModel.CurrentCategory, x => x.ViewModel.ShowsFilterFlapView)
                    .Where(x => x.Item1 is not null && x.Item2 && FilterFlapView != null)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(x => FilterFlapView.Title = x.Item1.Title?.ToUpper())
                    .Do(x => FilterFlapView.SetAccessibilityLabel(Translations.acc_label_category_filter.WithParams(x.Item1.Name)))
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                // Binds the refresh command by name, so it resolves against the page's
                // BindingContext.
                Schedulers.MainScheduler.Schedule(() =>
                {
                    RefreshView.SetBinding(RefreshView.CommandProperty, new Binding(nameof(IKioskFilesViewModel.FetchTORDENIADataCommand)));
                });

                // StartWith applies the colours once right away, then again on each change signal.
                ColorsDictionary.ColorChangedSignals.StartWith(Unit.Default)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(_ =>
                    {
                        Color colorPrimaryText = ColorsDictionary.ButtonPrimaryText;
                        Color primaryBackground = ColorsDictionary.ButtonPrimaryBackground;

                        ProgressIndicator.Color = colorPrimaryText;
                        ProgressIndicator.BackgroundColor = primaryBackground;
                        RefreshView.RefreshColor = colorPrimaryText;
                        RefreshView.BackgroundColor = primaryBackground;
                        CollectionView.BackgroundColor = ColorsDictionary.KioskBackground;
                        NoKioskFilesAvailableLabel.TextColor = ColorsDictionary.KioskText;

                        // The flap exists only while shown; a new flap gets its colours from the
                        // initializer in AddFilterFlapView.
                        if (FilterFlapView != null)
                        {
                            FilterFlapView.TitleColor = ColorsDictionary.FlapText;
                            FilterFlapView.BackgroundColor = ColorsDictionary.FlapBackground;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        void TryHandleFilterFlapViewVisibility(bool isVisible)
        {
            // Any exception from adding or removing the flap is swallowed and does not leave this
            // method.
            try
            {
                HandleFilterFlapViewVisibility(isVisible);
            }
            catch (Exception)
            {
            }
        }

        void HandleFilterFlapViewVisibility(bool isVisible)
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

        void AddFilterFlapView()
        {
            // Removing an existing flap first detaches its handlers, so the container holds only
            // one flap.
            if (FilterFlapView != null)
            {
                RemoveFilterFlapView();
            }

            FilterView = new KioskFilesFilterView();

            // On iOS the top margin equals the main tab height; on other platforms it is zero.
            FilterFlapView = new FlapView()
            {
                Margin = new Thickness(0, ( Device.RuntimePlatform == Device.iOS ? DimensionsDictionary.Instance.HeightMainTabs : 0), 0, 0),
                VerticalOptions = LayoutOptions.Start,
                TitleColor = ColorsDictionary.FlapText,
                BackgroundColor = ColorsDictionary.FlapBackground,
                ContentView = FilterView.ContentView,
                Title = ViewModel?.CurrentCategory?.Title?.ToUpper()
            };

            // Tapping the background or reaching the last node closes the flap;
            // RemoveFilterFlapView detaches both handlers.
            FilterView.BackgroundTouched += CloseFilterFlapView;
            FilterView.LastNodeReached += CloseFilterFlapView;

            // Accessibility is turned off for the container and flap while UI tests run.
            Container.SetIsAccessible(!TestHelper.IsUITestRunning);
            FilterFlapView.SetIsAccessible(!TestHelper.IsUITestRunning);

            FilterFlapView.SetAccessibilityHint(Translations.acc_hint_category_filter);

            Container.Children.Add(FilterFlapView);
        }

        void RemoveFilterFlapView()
        {
            // The FilterView and FilterFlapView properties stay set after removal, and the next
            // AddFilterFlapView replaces them.
            FilterView.BackgroundTouched -= CloseFilterFlapView;
            FilterView.LastNodeReached -= CloseFilterFlapView;
            Container.Children.Remove(FilterFlapView);
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
           
            ApplyGridSpan();
            // Paired with the unsubscribe in OnDisappearing, so the span is updated only while the
            // page is visible.
            DeviceDisplay.MainDisplayInfoChanged += ApplyGridSpan;
        }

        void ApplyGridSpan(object sender = null, DisplayInfoChangedEventArgs args = null)
        {
            // A phone always gets 1 column; another idiom gets 2 in portrait and 3 otherwise, e.g.
            // a tablet turned to landscape goes from 2 to 3.
            GridItemsLayout.Span = DeviceInfo.Idiom == DeviceIdiom.Phone ? 1 : DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? 2 : 3;
        }

        void CloseFilterFlapView(object sender = null, EventArgs e = null)
        {
            // The close task is not awaited; Ignore discards it so the event handler returns at
            // once.
            FilterFlapView.CloseAsync().Ignore();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            DeviceDisplay.MainDisplayInfoChanged -= ApplyGridSpan;
        }

        KioskFilesFilterView FilterView { get; set; }

        FlapView FilterFlapView { get; set; }
    }
}

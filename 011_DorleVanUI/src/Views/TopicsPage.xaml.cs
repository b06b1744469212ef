/*
 * Shows the view model's topic list in a collection view and keeps the page colors in step with
 * the shared color dictionary. While the page is active, each non-null topic list is placed into
 * the collection view on the main scheduler. The colors are applied once at activation and again
 * on every color-change signal.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorleVan.UI.Utils;
using static DorleVan.UI.Utils.Schedulers;
using DorleVan.UI.Views.Base;
using Xamarin.Essentials;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicsPage : ContentPageBase<ITopicsViewModel>
    {
        public TopicsPage() : base(null)
        {
            InitializeComponent();
            InitializeViewModel();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(x => x.ViewModel.TopicViewModels)
                    .WhereNotNull()
                    .Throttle(System.TimeSpan.FromMilliseconds(DeviceInfo.Platform == DevicePlatform.iOS ? 500 : 0))
                    .ObserveOn(MainScheduler)
                    .BindTo(this, x => x.CollectionView.ItemsSource)
                    .DisposeWith(disposables);
                
                // StartWith applies the current colors right away instead of waiting for the first
                // change signal.
                ColorsDictionary.ColorChangedSignals.StartWith(Unit.Default).ObserveOn(MainScheduler).SubscribeSafe(_ =>
                {
                    CollectionView.BackgroundColor = ColorsDictionary.KioskBackground;
                    ProgressIndicator.Color = ColorsDictionary.ButtonPrimaryText;
                    ProgressIndicator.BackgroundColor = ColorsDictionary.ButtonPrimaryBackground;
                    
                });
            });
        }
        
        protected override void OnSizeAllocated (double width, double height)
        {
            base.OnSizeAllocated(width,height);        
            // Size allocation can happen while no view model is attached, so the height is only
            // passed on when one exists.
            if(this.ViewModel!=null)
                this.ViewModel.ViewHeight = height;                   
        }
    }
}

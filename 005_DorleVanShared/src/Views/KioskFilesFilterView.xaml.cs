/*
 * Hosts a tree menu of kiosk file categories and keeps it in step with a view model. Node
 * selections in the menu reach the view model as an observable. The view model's current node is
 * announced for accessibility and then set back on the menu on the main scheduler. When the view
 * model reports the last node was reached, the view raises its own event, and background touches
 * pass straight through from the menu.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using TreeMenuView.Shared.Models;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Services.Accessibility;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;

namespace DorleVan.Shared.Views;

public partial class KioskFilesFilterView : ContentViewBase<IKioskFilesFilterViewModel>
{
    private readonly IKioskFileCategorySelector _categorySelector;
    private TreeMenuView<KioskFileCategory, long> _treeMenu;
        
    public KioskFilesFilterView(IKioskFileCategorySelector categorySelector)
    {
        // Stored before the view model is created, because CreateViewModel passes it to the new
        // view model.
        _categorySelector = categorySelector;

        InitializeViewModel();
        InitializeComponent();
        // Runs after InitializeComponent because it adds the menu to Container.
        InitViews();

        this.WhenActivated(disposables =>
        {
            ViewModel.SelectedNode = Observable.FromEventPattern<TreeNode<KioskFileCategory, long>?>(_treeMenu, nameof(TreeMenuView<KioskFileCategory, long>.NodeSelected))
                .Select(x => x.EventArgs);

            this.WhenAnyValue(x => x.ViewModel.CurrentNode)
                .WhereNotNull()
                .Do(AnnounceSelectedNode)
                .Where(x => _treeMenu.CurrentNode == null || !x.IsDataCompletelyEqual(_treeMenu.CurrentNode))
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => _treeMenu.CurrentNode = x)
                .DisposeWith(disposables);
                
            this.WhenAnyValue(x => x.ViewModel.HasReachedLastNode)
                .ObserveOn(Schedulers.MainScheduler)
                .WhereIsTrue()
                .SubscribeSafe(_ => LastNodeReached?.Invoke(this, EventArgs.Empty))
                .DisposeWith(disposables);
        });
    }
        
    private void InitViews()
    {
        _treeMenu = new TreeMenuView<KioskFileCategory, long>();
        Container.Children.Add(_treeMenu);
    }
        
    private void AnnounceSelectedNode(TreeNode<KioskFileCategory, long> node)
    {
        Locator.Current.GetService<IAccessibilityService>()!.AnnounceForAccessibility(
            node.ChildNodes.Count == 0
                ? Translations.acc_announcement_category.WithParams(node.Data.Name)
                : Translations.acc_announcement_category_with_subs.WithParams(node.Data.Name, node.ChildNodes.Count.ToString()));
    }
        
    protected override IKioskFilesFilterViewModel CreateViewModel()
    {
        return new KioskFilesFilterViewModel(_categorySelector);
    }
        
    public event EventHandler? LastNodeReached;
    public View ContentView => Container;

    /// <summary>
    /// Handlers attach to the menu directly, so they work only once InitViews has created it.
    /// </summary>
    public event EventHandler? BackgroundTouched
    {
        add => _treeMenu.BackgroundTouched += value;
        remove => _treeMenu.BackgroundTouched -= value;
    }
}

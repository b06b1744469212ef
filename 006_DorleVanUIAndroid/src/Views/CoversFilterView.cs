/*
 * Wraps a tree menu of cover categories and keeps it in step with an ICoversFilterViewModel. Every
 * constructor builds the menu, and OnLoadView adds it so it fills the frame. Nodes chosen in the
 * menu reach the view model through its SelectedNode observable. The view model's CurrentNode is
 * pushed back into the menu and reloads it. LastNodeReached is raised each time the view model
 * reports that the last node has been reached.
 */
#nullable enable

using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using TreeMenuView.Android;
using TreeMenuView.Shared.Models;

namespace DorleVan.UI.Android.Views;

public sealed partial class CoversFilterView : FrameLayoutBase<ICoversFilterViewModel>
{
    private TreeMenuView<CoverCategory, long>? _treeMenu;
    
    public CoversFilterView(nint handle, JniHandleOwnership ownership) : base(handle, ownership)
        => InitTreeMenu();
    
    public CoversFilterView(Context context, bool autoCreateViewModel = true) : base(context, autoCreateViewModel)
        => InitTreeMenu();
    
    public CoversFilterView(Context context, IAttributeSet? attrs) : base(context, attrs)
        => InitTreeMenu();

    public CoversFilterView(Context context, IAttributeSet? attrs, int defStyle) : base(context, attrs, defStyle)
        => InitTreeMenu();

    protected override ICoversFilterViewModel CreateViewModel()
        => new CoversFilterViewModel();
    
    private void InitTreeMenu()
    {
        var cellPadding = Resources!.GetDimensionPixelSize(Resource.Dimension.treemenu_cell_padding);
        // Each cell is a plain TreeMenuCell on the same context, whatever the node. The cell
        // padding comes from a dimension resource.
        _treeMenu = new TreeMenuView<CoverCategory, long>(Context!, (_, _) => new TreeMenuCell<CoverCategory, long>(Context!), cellPadding);
    }

    protected override void OnLoadView(CompositeDisposable disposables)
        => AddView(_treeMenu!, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));

    protected override void OnViewModelAttached(CompositeDisposable disposables)
    {
        Schedulers.BindingScheduler.Schedule(() =>
        {
            var selectedNodes = Observable.FromEventPattern<TreeNode<CoverCategory, long>>(_treeMenu!, nameof(_treeMenu.NodeSelected))
                .Select(x => x.EventArgs);
            
            // The view model gets the selection stream itself, not single values. Each
            // NodeSelected event from the menu arrives as a TreeNode.
            ViewModel!.SelectedNode = selectedNodes;
            
            // Do runs before the filter, so every non-null node is announced, even one that does
            // not change the menu. Nodes whose data equals the menu's current node are dropped, so
            // the menu is not reset and reloaded for an equal node.
            this.WhenAnyValue(x => x.ViewModel!.CurrentNode)
                .WhereNotNull()
                .Do(AnnounceSelectedNode)
                .Where(x => _treeMenu!.CurrentNode == null || !x.IsDataCompletelyEqual(_treeMenu.CurrentNode))
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(SetCurrentNode)
                .DisposeWith(disposables);

            // WhereIsTrue passes on only true values, so the event fires each time
            // HasReachedLastNode turns true and never when it turns false.
            this.WhenAnyValue(x => x.ViewModel!.HasReachedLastNode)
                .ObserveOn(Schedulers.MainScheduler)
                .WhereIsTrue()
                .SubscribeSafe(_ => LastNodeReached?.Invoke(this, EventArgs.Empty))
                .DisposeWith(disposables);
        });
    }

    private void SetCurrentNode(TreeNode<CoverCategory, long> node)
    {
        // Assigning the node alone does not redraw the menu, so ReloadData follows it.
        _treeMenu!.CurrentNode = node;
        _treeMenu.ReloadData();
    }

    public void ReloadData()
        => _treeMenu?.ReloadData();

    public event EventHandler? LastNodeReached;

    /// <summary>
    /// Handlers are added to and removed from the tree menu itself. This relies on a constructor
    /// having already created _treeMenu.
    /// </summary>
    public event EventHandler? BackgroundTouched
    {
        add => _treeMenu!.BackgroundTouched += value;
        remove => _treeMenu!.BackgroundTouched -= value;
    }
}

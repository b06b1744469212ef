/*
 * Defines the contract for a kiosk file category filter. Here CurrentNode is read-only and node
 * selections are pushed in through a set-only stream.
 */
using DorleVan.Shared.Models.Categories;
using ReactiveUI;
using Splat;
using System;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.ViewModels;

public interface IKioskFilesFilterViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public TreeNode<KioskFileCategory, long> CurrentNode { get; }

    public bool HasReachedLastNode { get; }

    public IObservable<TreeNode<KioskFileCategory, long>> SelectedNode { set; }
}

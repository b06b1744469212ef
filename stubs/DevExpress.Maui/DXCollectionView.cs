// Stand-in for DevExpress.Maui.CollectionView's DXCollectionView: MAUI's CollectionView with load-more, span count, refresh state, indicator color and current-item change.
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.CollectionView {
    /// <summary>
    /// Unlike DevExpress's DXCollectionView, which is a control of its own rather than a MAUI
    /// CollectionView, this stub inherits MAUI's CollectionView, so base members such as
    /// ItemsLayout, SelectionChanged and RemainingItemsThreshold are reachable through it too.
    /// </summary>
    public class DXCollectionView : Microsoft.Maui.Controls.CollectionView {
        public static readonly BindableProperty IsLoadMoreEnabledProperty =
            BindableProperty.Create(nameof(IsLoadMoreEnabled), typeof(bool), typeof(DXCollectionView), false);
        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(DXCollectionView));
        /// <summary>
        /// In this stub IsRefreshing and IndicatorColor are only stored and no refresh indicator is
        /// ever drawn, unlike DevExpress, which shows its indicator while IsRefreshing is true.
        /// </summary>
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(DXCollectionView), false, BindingMode.TwoWay);
        public static readonly BindableProperty IndicatorColorProperty =
            BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(DXCollectionView));
        public static readonly BindableProperty ItemSpanCountProperty =
            BindableProperty.Create(nameof(ItemSpanCount), typeof(int), typeof(DXCollectionView), 1,
                validateValue: (_, value) => (int)value >= 1,
                propertyChanged: (bindable, _, value) => ((DXCollectionView)bindable).ItemsLayout = (int)value == 1
                    ? LinearItemsLayout.Vertical
                    : new GridItemsLayout((int)value, ItemsLayoutOrientation.Vertical));

        /// <summary>
        /// Reaching the last item runs LoadMoreCommand while IsLoadMoreEnabled is true.
        /// </summary>
        public DXCollectionView() {
            RemainingItemsThreshold = 0;
            RemainingItemsThresholdReached += (_, _) => {
                if(IsLoadMoreEnabled && LoadMoreCommand?.CanExecute(null) == true)
                    LoadMoreCommand.Execute(null);
            };
            SelectionChanged += (_, e) => CurrentItemChanged?.Invoke(this,
                new CurrentItemChangedEventArgs(e.PreviousSelection.FirstOrDefault(), e.CurrentSelection.FirstOrDefault()));
        }

        public bool IsLoadMoreEnabled {
            get => (bool)GetValue(IsLoadMoreEnabledProperty);
            set => SetValue(IsLoadMoreEnabledProperty, value);
        }
        public ICommand LoadMoreCommand {
            get => (ICommand)GetValue(LoadMoreCommandProperty);
            set => SetValue(LoadMoreCommandProperty, value);
        }
        public bool IsRefreshing {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }
        public Color IndicatorColor {
            get => (Color)GetValue(IndicatorColorProperty);
            set => SetValue(IndicatorColorProperty, value);
        }
        public int ItemSpanCount {
            get => (int)GetValue(ItemSpanCountProperty);
            set => SetValue(ItemSpanCountProperty, value);
        }

        /// <summary>
        /// Raised when the selected item changes.
        /// </summary>
        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;
    }

    public class CurrentItemChangedEventArgs(object oldItem, object newItem) : EventArgs {
        public object OldItem { get; } = oldItem;
        public object NewItem { get; } = newItem;
    }

    public static class Initializer {
        /// <summary>
        /// Nothing to prepare: the control needs no native library here.
        /// </summary>
        public static void Init() {
        }
    }
}

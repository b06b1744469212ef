// Stand-in for CarouselView.Maui's CarouselViewControl: MAUI's CarouselView with the plugin's properties, PositionSelected and autoplay.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace CarouselView.Abstractions {
    public class CarouselViewControl : Microsoft.Maui.Controls.CarouselView {
        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty IndicatorsTintColorProperty =
            BindableProperty.Create(nameof(IndicatorsTintColor), typeof(Color), typeof(CarouselViewControl), Colors.Silver);
        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty =
            BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Colors.Gray);
        public static readonly BindableProperty IgnoreSafeAreaProperty =
            BindableProperty.Create(nameof(IgnoreSafeArea), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty AutomaticItemDisposalProperty =
            BindableProperty.Create(nameof(AutomaticItemDisposal), typeof(bool), typeof(CarouselViewControl), true);
        public static readonly BindableProperty InfiniteScrollingProperty =
            BindableProperty.Create(nameof(InfiniteScrolling), typeof(bool), typeof(CarouselViewControl), false,
                propertyChanged: (bindable, _, value) => ((CarouselViewControl)bindable).Loop = (bool)value);
        public static readonly BindableProperty AutoplayIntervalProperty =
            BindableProperty.Create(nameof(AutoplayInterval), typeof(int), typeof(CarouselViewControl), 0,
                propertyChanged: (bindable, _, _) => ((CarouselViewControl)bindable).StartAutoplay());

        int autoplayGeneration;

        /// <summary>
        /// MAUI's carousel loops by default, the plugin's does not.
        /// </summary>
        public CarouselViewControl() {
            Loop = false;
        }

        /// <summary>
        /// ShowIndicators and the two tint colors are only stored; this stub draws no page
        /// indicators, while the plugin shows them.
        /// </summary>
        public bool ShowIndicators {
            get => (bool)GetValue(ShowIndicatorsProperty);
            set => SetValue(ShowIndicatorsProperty, value);
        }
        public Color IndicatorsTintColor {
            get => (Color)GetValue(IndicatorsTintColorProperty);
            set => SetValue(IndicatorsTintColorProperty, value);
        }
        public Color CurrentPageIndicatorTintColor {
            get => (Color)GetValue(CurrentPageIndicatorTintColorProperty);
            set => SetValue(CurrentPageIndicatorTintColorProperty, value);
        }
        public bool IgnoreSafeArea {
            get => (bool)GetValue(IgnoreSafeAreaProperty);
            set => SetValue(IgnoreSafeAreaProperty, value);
        }
        public bool AutomaticItemDisposal {
            get => (bool)GetValue(AutomaticItemDisposalProperty);
            set => SetValue(AutomaticItemDisposalProperty, value);
        }
        public bool InfiniteScrolling {
            get => (bool)GetValue(InfiniteScrollingProperty);
            set => SetValue(InfiniteScrollingProperty, value);
        }
        /// <summary>
        /// Seconds between automatic moves to the next item; 0 turns autoplay off.
        /// </summary>
        public int AutoplayInterval {
            get => (int)GetValue(AutoplayIntervalProperty);
            set => SetValue(AutoplayIntervalProperty, value);
        }

        /// <summary>
        /// Whether moving to a new position is animated.
        /// </summary>
        public bool AnimateTransition {
            get => IsScrollAnimated;
            set => IsScrollAnimated = value;
        }

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        protected override void OnPositionChanged(PositionChangedEventArgs args) {
            base.OnPositionChanged(args);
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = args.CurrentPosition });
        }

        /// <summary>
        /// As the plugin's renderer does once it shows new items: tells the position shown.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null) {
            base.OnPropertyChanged(propertyName);
            if(propertyName == nameof(ItemsSource) && ItemsSource != null)
                PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = Position });
        }

        /// <summary>
        /// Runs on the current thread's dispatcher; without one (no UI thread) there is no
        /// autoplay. A new interval stops the previous timer.
        /// </summary>
        void StartAutoplay() {
            var generation = ++autoplayGeneration;
            var seconds = AutoplayInterval;
            var dispatcher = Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();
            if(seconds <= 0 || dispatcher == null)
                return;
            dispatcher.StartTimer(TimeSpan.FromSeconds(seconds), () => {
                if(generation != autoplayGeneration)
                    return false;
                var count = ItemsSource?.Cast<object>().Count() ?? 0;
                if(count > 1 && (InfiniteScrolling || Position + 1 < count))
                    Position = (Position + 1) % count;
                return true;
            });
        }
    }

    public class PositionSelectedEventArgs : EventArgs {
        public int NewValue { get; set; }
    }
}

/*
 * Makes a carousel appear to scroll endlessly. With more than one item, the list gets a copy of
 * the last item at the front and a copy of the first item at the end, and the carousel starts on
 * index 1. When a padded end is selected, the handler jumps without animation to the matching real
 * item. Dispose detaches that handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CarouselView.Abstractions;
using DorleVan.Shared.Extensions;

namespace DorleVan.UI.Views.Utils
{
    public sealed class InfiniteScrollCarouselAdapter<T> : IDisposable where T : ICanBeCopied<T>
    {
        private readonly CarouselViewControl _carousel;

        public InfiniteScrollCarouselAdapter(CarouselViewControl carousel, IList<T> items)
        {
            _carousel = carousel;
            // Zero or one item leaves nothing to wrap, so the list is exposed unchanged and no
            // handler is attached.
            if (items.Count > 1)
            {
                _carousel.PositionSelected += HandlePositionSelected;
                InitItemsSource(items);
                SetPositionWithoutAnimation(1);
            }
            else
            {
                ItemsSource = items;
            }
        }

        private async void HandlePositionSelected(object sender, PositionSelectedEventArgs e)
        {
            await System.Threading.Tasks.Task.Delay(100);
            // Example: items A,B,C become C',A,B,C,A'. Landing on 0 (C') jumps to 3 (C), and
            // landing on 4 (A') jumps to 1 (A).
            if (e.NewValue == 0)
            {
                SetPositionWithoutAnimation(ItemsSource.Count - 2);
            }
            else if (e.NewValue == ItemsSource.Count - 1)
            {
                SetPositionWithoutAnimation(1);
            }
        }

        private void InitItemsSource(ICollection<T> items)
        {
            ItemsSource = items.ToList();
            ItemsSource.Insert(0, items.Last().CreateCopy());
            ItemsSource.Add(items.First().CreateCopy());
        }

        private void SetPositionWithoutAnimation(int position)
        {
            // Animation is off only for this jump, so the wrap doesn't show as a scroll, and is
            // then turned back on.
            _carousel.AnimateTransition = false;
            _carousel.SetPositionSafe(position);
            _carousel.AnimateTransition = true;
        }

        public IList<T> ItemsSource { get; private set; }

        public void Dispose()
        {
            _carousel.PositionSelected -= HandlePositionSelected;
        }
    }
}

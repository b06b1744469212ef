// Stand-in for FFImageLoading.Maui's CachedImage and SvgCachedImage: a MAUI Image that loads a URL source through ImageService (with retries and the memory cache) and raises Finish when loading ends.
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using FFImageLoading.Work;

namespace FFImageLoading.Maui {
    public class CachedImage : Image {
        public static readonly BindableProperty RetryCountProperty =
            BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 3);
        public static readonly BindableProperty RetryDelayProperty =
            BindableProperty.Create(nameof(RetryDelay), typeof(int), typeof(CachedImage), 250);
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage),
                defaultValueCreator: _ => new List<ITransformation>());

        CancellationTokenSource loading;

        public int RetryCount {
            get => (int)GetValue(RetryCountProperty);
            set => SetValue(RetryCountProperty, value);
        }
        /// <summary>
        /// Milliseconds between retries.
        /// </summary>
        public int RetryDelay {
            get => (int)GetValue(RetryDelayProperty);
            set => SetValue(RetryDelayProperty, value);
        }
        public bool DownsampleToViewSize {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }
        public List<ITransformation> Transformations {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        /// <summary>
        /// Raised once per source when its loading ends, whether it succeeded or failed; a newer
        /// source cancels the older one's loading and its Finish.
        /// </summary>
        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            base.OnPropertyChanged(propertyName);
            if(propertyName == SourceProperty.PropertyName)
                _ = LoadSourceAsync(Source);
        }

        /// <summary>
        /// Loads the current source again, e.g. after the transformations changed.
        /// </summary>
        public void ReloadImage() => _ = LoadSourceAsync(Source);

        async Task LoadSourceAsync(ImageSource source) {
            loading?.Cancel();
            if(source == null)
                return;
            var cancellation = loading = new CancellationTokenSource();
            Exception error = null;
            if(source is UriImageSource uriSource) {
                try {
                    using var _ = await ImageService.Instance.LoadUrl(uriSource.Uri.AbsoluteUri)
                        .Retry(RetryCount, RetryDelay)
                        .LoadStreamAsync(cancellation.Token);
                } catch(OperationCanceledException) when(cancellation.IsCancellationRequested) {
                    return;
                } catch(Exception e) {
                    error = e;
                }
            }
            if(!cancellation.IsCancellationRequested)
                Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs(source, error));
        }
    }

    public class SvgCachedImage : CachedImage {
    }

    public static class CachedImageEvents {
        public class FinishEventArgs(ImageSource source, Exception error) : EventArgs {
            public ImageSource Source { get; } = source;
            /// <summary>
            /// Null when loading succeeded.
            /// </summary>
            public Exception Error { get; } = error;
        }
    }
}

// Stand-in for CommunityToolkit.Maui's Snackbar: holds the message, action and look, and makes itself the shown snackbar until its duration ends, it is dismissed or another is shown; there is no native view here.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts {
    public class Snackbar : ISnackbar {
        static readonly object gate = new();
        static (ISnackbar snackbar, CancellationTokenSource timer) current;

        /// <summary>
        /// The snackbar on screen now, or null: what a host shows, and whose Action a tap runs.
        /// </summary>
        public static ISnackbar Shown {
            get {
                lock(gate)
                    return current.snackbar;
            }
        }

        public string Text { get; init; }
        public Action Action { get; init; }
        public string ActionButtonText { get; init; }
        public TimeSpan Duration { get; init; }
        public SnackbarOptions VisualOptions { get; init; }

        public static ISnackbar Make(string message, Action action = null, string actionButtonText = "OK", TimeSpan? duration = null, SnackbarOptions visualOptions = null) =>
            new Snackbar {
                Text = message,
                Action = action,
                ActionButtonText = actionButtonText,
                Duration = duration ?? TimeSpan.FromSeconds(3),
                VisualOptions = visualOptions ?? new SnackbarOptions()
            };

        /// <summary>
        /// Completes once the snackbar is shown; it goes away by itself after Duration.
        /// </summary>
        public Task Show(CancellationToken token = default) {
            token.ThrowIfCancellationRequested();
            var timer = new CancellationTokenSource();
            lock(gate) {
                current.timer?.Cancel();
                current = (this, timer);
            }
            Task.Delay(Duration, timer.Token).ContinueWith(_ => {
                lock(gate)
                    if(current.timer == timer)
                        current = default;
            }, TaskScheduler.Default);
            return Task.CompletedTask;
        }

        public Task Dismiss(CancellationToken token = default) {
            lock(gate) {
                if(current.snackbar == this) {
                    current.timer.Cancel();
                    current = default;
                }
            }
            return Task.CompletedTask;
        }
    }
}

// Stand-in for CommunityToolkit.Maui.Core's ISnackbar and SnackbarOptions: a snackbar's contract and look.
using Microsoft.Maui;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core {
    public interface ISnackbar {
        string Text { get; }
        Action Action { get; }
        string ActionButtonText { get; }
        TimeSpan Duration { get; }
        SnackbarOptions VisualOptions { get; }
        Task Show(CancellationToken token = default);
        Task Dismiss(CancellationToken token = default);
    }

    public class SnackbarOptions {
        public Color BackgroundColor { get; set; } = Colors.LightGray;
        public Color TextColor { get; set; } = Colors.Black;
        public Color ActionButtonTextColor { get; set; } = Colors.Black;
        public CornerRadius CornerRadius { get; set; } = new(4);
        /// <summary>
        /// The toolkit's default is a 14-point system font, not Font.Default.
        /// </summary>
        public Microsoft.Maui.Font Font { get; set; } = Microsoft.Maui.Font.Default;
        public Microsoft.Maui.Font ActionButtonFont { get; set; } = Microsoft.Maui.Font.Default;
    }
}

/*
 * Keeps a list item's colors in step with the app's color scheme and tags its container for UI
 * automation and accessibility. Colors are applied in the constructor and again on Loaded, while
 * Unloaded drops the subscription, so a reattached view subscribes anew.
 */
using System.Reactive;
using System.Reactive.Linq;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Utils;
using DorleVan.UI.Resources;

// ReSharper disable once CheckNamespace
namespace DorleVan.Shared.Views;

/// <summary>
/// A view element to display a single list item.
/// </summary>
public partial class KioskFileItemView
{
    /// <summary>
    /// Non-null while the view listens for color changes; InitColors checks it to avoid subscribing
    /// twice.
    /// </summary>
    private System.IDisposable? _colorSubscription;
    /// <summary>
    /// Standard constructor for the <see cref="KioskFileItemView"/>.
    /// </summary>
    public KioskFileItemView()
    {
        InitializeComponent();

        InitColors();
        // Restores the subscription after Unloaded cleared it; on the first load the constructor's
        // subscription makes this return early.
        Loaded += (_, _) => InitColors();
        Unloaded += (_, _) =>
        {
            _colorSubscription?.Dispose();
            _colorSubscription = null;
        };
        SetupAccessibility();
    }

    private void InitColors()
    {
        if (_colorSubscription != null)
        {
            return;
        }

        // StartWith paints the current colors at once instead of waiting for a change, and
        // ObserveOn moves each update to the main scheduler before controls are touched.
        _colorSubscription = ColorsDictionary.ColorChangedSignals.StartWith(Unit.Default)
            .ObserveOn(Schedulers.MainScheduler)
            .SubscribeSafe(_ =>
            {
                Icon.TintColor = ColorsDictionary.KioskFileIcon;
                TitleLabel.TextColor = ColorsDictionary.KioskFileNameText;
                DescriptionLabel.TextColor = ColorsDictionary.KioskFileDescriptionText;
                TypeAndSizeLabel.TextColor = ColorsDictionary.KioskFileTypeAndSizeText;
                Divider.BackgroundColor = ColorsDictionary.KioskFileDivider;
            });
    }

    private void SetupAccessibility()
    {
        Container.AutomationId = "KioskFileCell";
        Container.SetAccessibilityHint(Translations.acc_hint_kiosk_file);
    }
}

/*
 * Shows up to four icon buttons (left, right, bottom, top) for a list of selection modes and
 * reports the chosen mode as an int through a callback. The constructor copies the modes and shows
 * one button per mode, in that order. When the page is sized while its container is still
 * transparent, the container fades and slides in while the buttons fly in from the screen edges.
 * Tapping a button or the background first plays the reverse animation, then invokes the callback
 * with that button's mode or None.
 */
using System.Linq;
using DorleVan.Shared.Models;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace DorleVan.Shared.Views;

public partial class SelectionModeChooseActionPage
{
    private readonly Action<int> _onResultAction;
    private readonly IList<Models.SelectionMode> _selectionActions;

    public SelectionModeChooseActionPage(IEnumerable<Models.SelectionMode> selectionActions, Action<int> onResultAction)
    {
        // Copied to a list so the click handlers can read a mode by button index.
        _selectionActions = selectionActions.ToList();
        _onResultAction = onResultAction;
        InitializeComponent();

        InitButtons();
    }

    private void InitButtons()
    {
        // The array order fixes the mapping: index 0 is left, 1 right, 2 bottom, 3 top. The click
        // handlers use the same indices.
        var buttons = new[] { ButtonLeft, ButtonRight, ButtonBottom, ButtonTop };
        for (var index = 0; index < _selectionActions.Count; index++)
        {
            var button = buttons[index];
            button.Icon = GetIcon(_selectionActions[index]);
            button.IsVisible = true;
        }
    }

    private static string GetIcon(Models.SelectionMode selectionAction)
    {
        // Only deletion, dynamic-link sharing and PDF sharing have icons, so any other mode, None
        // included, throws ArgumentException.
        return selectionAction switch
        {
            Models.SelectionMode.Deletion => "ic_trash2",
            Models.SelectionMode.ShareDynamicLink => "ic_share2",
            Models.SelectionMode.SharePdf => "ic_widget_email",
            _ => throw new ArgumentException($"Selection action {selectionAction} is not supported")
        };
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // The intro runs only while the container is fully transparent, so size changes after the
        // fade-in do not replay it.
        if (Container.Opacity == 0)
        {
            AnimateViewsInAsync().Ignore();
        }
    }

    private Task AnimateViewsInAsync()
    {
        // Starts 8 units low so that the translate back to 0 slides it up while it fades in.
        Container.TranslationY = 8;

        return Task.WhenAll(
            Container.FadeTo(1, 250),
            Container.TranslateTo(0, 0, 250),
            AnimateButtonsInAsync()
        );
    }

    private Task AnimateButtonsInAsync()
    {
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        // Half the screen width in device-independent units minus one button width. For example,
        // 1080 px at density 3 gives 180, and a 48-wide button leaves 132.
        var distance = displayInfo.Width / 2 / displayInfo.Density - ButtonLeft.Width;

        ButtonLeft.TranslationX = -distance;
        ButtonRight.TranslationX = distance;
        ButtonTop.TranslationY = -distance;
        ButtonBottom.TranslationY = distance;

        return Task.WhenAll(
            ButtonLeft.TranslateTo(0, 0, 250, Easing.SinIn),
            ButtonRight.TranslateTo(0, 0, 250, Easing.SinIn),
            ButtonTop.TranslateTo(0, 0, 250, Easing.SinIn),
            ButtonBottom.TranslateTo(0, 0, 250, Easing.SinIn)
        );
    }

    private async void OnClickBackground(object sender, EventArgs e)
    {
        await CloseAsync(Models.SelectionMode.None);
    }

    private async Task CloseAsync(Models.SelectionMode selectedAction)
    {
        await AnimateViewsOutAsync();

        // Runs only after the exit animation finishes and passes the enum's numeric value.
        _onResultAction.Invoke((int)selectedAction);
    }

    private Task AnimateViewsOutAsync()
    {
        return Task.WhenAll(
            Container.FadeTo(0, 250),
            AnimateButtonsOutAsync()
        );
    }

    private Task AnimateButtonsOutAsync()
    {
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        // Same distance as the intro, so each button leaves toward the edge it came from.
        var distance = displayInfo.Width / 2 / displayInfo.Density - ButtonLeft.Width;

        return Task.WhenAll(
            ButtonLeft.TranslateTo(-distance, 0, 250, Easing.SinOut),
            ButtonRight.TranslateTo(distance, 0, 250, Easing.SinOut),
            ButtonTop.TranslateTo(0, -distance, 250, Easing.SinOut),
            ButtonBottom.TranslateTo(0, distance, 250, Easing.SinOut)
        );
    }

    private async void OnClickButtonLeft(object sender, EventArgs e)
    {
        await CloseAsync(_selectionActions[0]);
    }

    private async void OnClickButtonRight(object sender, EventArgs e)
    {
        await CloseAsync(_selectionActions[1]);
    }

    private async void OnClickButtonBottom(object sender, EventArgs e)
    {
        await CloseAsync(_selectionActions[2]);
    }

    private async void OnClickButtonTop(object sender, EventArgs e)
    {
        await CloseAsync(_selectionActions[3]);
    }
}

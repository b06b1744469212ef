using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Graphics;
using Google.Android.Material.TextField;
using Java.Lang;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using DorleVan.Shared.Controls;

namespace DorleVan.Shared.Handlers;

/// <summary>
/// Wraps a Material TextInputLayout holding one TextInputEditText, so the floating label and bottom
/// border colours can be set per focus state.
/// </summary>
public class MaterialEntryHandler : ViewHandler<MaterialEntry, TextInputLayout>
{
    /// <summary>
    /// Every colour property maps to one of two apply methods that rebuild the whole colour set, so
    /// mapping order between colour properties does not matter.
    /// </summary>
    public static PropertyMapper
        <MaterialEntry, MaterialEntryHandler> PropertyMapper = new(ViewHandler.ViewMapper)
        {
            [nameof(MaterialEntry.Text)] = MapText,
            [nameof(MaterialEntry.Placeholder)] = MapPlaceholder,
            [nameof(MaterialEntry.TextColor)] = MapTextColor,
            [nameof(MaterialEntry.BottomBorderColor)] = MapBottomBorderColor,
            [nameof(MaterialEntry.BottomBorderFocusedColor)] = MapBottomBorderFocusedColor,
            [nameof(MaterialEntry.PlaceholderColor)] = MapPlaceholderColor,
            [nameof(MaterialEntry.FloatingLabelTextColor)] = MapFloatingLabelTextColor,
            [nameof(MaterialEntry.FloatingLabelActiveTextColor)] =
                MapFloatingLabelActiveTextColor
        };

    /// <summary>
    /// Constructor for the handler that maps the properties.
    /// </summary>
    public MaterialEntryHandler() : base(PropertyMapper)
    {
    }

    /// <summary>
    /// Sets the text to the view.
    /// </summary>
    /// <param name="handler">Handler mapping the controls.</param>
    /// <param name="view">Our material entry.</param>
    public static void MapText(MaterialEntryHandler handler, MaterialEntry view)
    {
        // PlatformView is null before the platform view is created or after disconnect; mapping is
        // skipped then.
        if (handler.PlatformView is { } textInputLayout)
        {
            // Setting Text moves the cursor to the start, so the selection is reset to the end
            // right after.
            textInputLayout.EditText.Text = view.Text;
            // Makes sure we keep the cursor at the end of the text.
            textInputLayout.EditText.SetSelection(textInputLayout.EditText?.Text?.Length ?? 0);
        }
    }

    /// <summary>
    /// Sets the placeholder text to the view.
    /// </summary>
    /// <param name="handler">Handler mapping the controls.</param>
    /// <param name="view">Our material entry.</param>
    public static void MapPlaceholder(MaterialEntryHandler handler, MaterialEntry view)
    {
        // The hint is set on the TextInputLayout, not the inner EditText, so it acts as the
        // floating label.
        if (handler.PlatformView is { } editText) editText.Hint = view.Placeholder;
    }
    
    /// <summary>
    /// Sets the text color to the view.
    /// </summary>
    /// <param name="handler">Handler mapping the controls.</param>
    /// <param name="view">Our material entry.</param>
    public static void MapTextColor(MaterialEntryHandler handler, MaterialEntry view)
    {
        // Text colour and border tint are applied together, so a change to any one reapplies all
        // of them.
        handler.ApplyTextColors();
    }

    /// <summary>
    /// Sets the bottom border color.
    /// </summary>
    /// <param name="handler">Handler mapping the controls.</param>
    /// <param name="view">Our material entry.</param>
    public static void MapBottomBorderColor(MaterialEntryHandler handler, MaterialEntry view)
    {
        handler.ApplyTextColors();
    }

    /// <summary>
    /// Shares ApplyTextColors because the focused border colour is one entry of the same background
    /// tint list.
    /// </summary>
    public static void MapBottomBorderFocusedColor(MaterialEntryHandler handler,
        MaterialEntry view)
    {
        handler.ApplyTextColors();
    }

    /// <summary>
    /// Sets the placeholder text color to the view.
    /// </summary>
    /// <param name="handler">Handler mapping the controls.</param>
    /// <param name="view">Our material entry.</param>
    public static void MapPlaceholderColor(MaterialEntryHandler handler, MaterialEntry view)
    {
        // Placeholder colour is not read directly; the hint colours come only from the two
        // floating label colours.
        handler.ApplyHintColors();
    }

    /// <summary>
    /// Sets the floating label text color.
    /// </summary>
    /// <param name="handler">Handler mapping the controls.</param>
    /// <param name="view">Our material entry.</param>
    public static void MapFloatingLabelTextColor(MaterialEntryHandler handler, MaterialEntry view)
    {
        handler.ApplyHintColors();
    }

    /// <summary>
    /// Sets the floating label text color when focused.
    /// </summary>
    /// <param name="handler">Handler mapping the controls.</param>
    /// <param name="view">Our material entry.</param>
    public static void
        MapFloatingLabelActiveTextColor(MaterialEntryHandler handler, MaterialEntry view)
    {
        handler.ApplyHintColors();
    }

    /// <summary>
    /// Creates the native view.
    /// </summary>
    /// <returns>Our view with the editable hint.</returns>
    /// <summary>
    /// The Android context of the embedding activity (MAUI's handler has none on plain .NET).
    /// </summary>
    private Android.Content.Context Context => WebViewProHandler.GetContext(MauiContext);

    protected override TextInputLayout CreatePlatformView()
    {
        // The inner EditText is added as a child so TextInputLayout adopts it as its EditText,
        // which ConnectHandler relies on.
        var materialLayout = new TextInputLayout(Context);
        var editText = new TextInputEditText(Context);

        materialLayout.AddView(editText);

        return materialLayout;
    }

    /// <summary>
    /// Connects the handler tied to our entry.
    /// </summary>
    /// <param name="platformView">The view to connect the handler to.</param>
    protected override void ConnectHandler(TextInputLayout platformView)
    {
        // The base call runs first so the handler is connected before the EditText is styled and
        // colours are read from VirtualView.
        base.ConnectHandler(platformView);
        EditText editText = platformView.EditText;
        // Text appearance is set before colours are applied, so the style cannot override the text
        // colour set below.
        editText.SetTextAppearance(Resource.Style.EditText);
        editText.FocusChange += OnEditTextFocusChange;
        // Minimum width of the layout follows the EditText maximum width.
        platformView.MinWidth = editText.MaxWidth;
        
        ApplyHintColors();
        ApplyTextColors();
    }

    /// <summary>
    /// Focus changed.
    /// </summary>
    /// <param name="sender">Sends the data.</param>
    /// <param name="e">Event.</param>
    private void OnEditTextFocusChange(object sender, View.FocusChangeEventArgs e)
    {
        // This is a hack, but it works. The reason this is needed is for controlling MAUI binding
        // to Text on focus.
        // The MAUI lifecycle would resolve order perfectly if we would rely on Xamarin Forms. This
        // means, that when we bind to Text, if we use FocusOut, focus-out will happen first, then
        // bind. The problem with that is that when we bind to text from an IValueConverter (for
        // e.g. with another view), binding happens on TextChanged. Which means it might occur
        // after focus-out from a second view event effectively binding the very old value before
        // the last keyup. Here, we fix this by ensuring binding happens on focus-out. Focus event
        // uses Post, which propagates the event to the queue after the focus action finishes.
        // The hack lies with the fact that we are retrieving the data from the sender instead of
        // from the function invocation itself. Strictly speaking, sender is sending the
        // correct data - the object that has the focus event, however it is still a bit conceptually
        // wrong to consume it this way especially from readability standpoint.
        
        if (sender is EditText platformText)
        {
            // Pushes the native text back to the control on every focus change, in and out; a null
            // native text becomes an empty string.
            VirtualView.Text = (platformText.Text ?? string.Empty);
            // Tint is reapplied after the focus change completes so the focused or unfocused
            // border colour is taken from the new state.
            platformText.Post(() =>
            {
                platformText.BackgroundTintList = GetBackgroundColors();
            });
        }
    }

    /// <summary>
    /// Applies hints/floating label text colors.
    /// </summary>
    private void ApplyHintColors()
    {
        // One state list is assigned to both hint colour properties so the label keeps the same
        // colours whether collapsed or floating.
        var hintColors = GetHintColors();
        PlatformView.HintTextColor = hintColors;
        // Previously set color
        PlatformView.DefaultHintTextColor = hintColors;
        // The end icon always uses the active label colour, whatever the focus state.
        PlatformView.SetEndIconTintList(ColorStateList.ValueOf(VirtualView
            .FloatingLabelActiveTextColor.ToPlatform()));
    }

    /// <summary>
    /// Gets hint reconfigured colors.
    /// </summary>
    /// <returns>A list of configured text colors for floating labels.</returns>
    private ColorStateList GetHintColors()
    {
        // Android uses the first matching state set: focused gives the active colour, otherwise
        // the normal label colour.
        return new ColorStateList(new[]
        {
            new[] { global::Android.Resource.Attribute.StateFocused },
            new[] { -global::Android.Resource.Attribute.StateFocused }
        }, new int[]
        {
            VirtualView.FloatingLabelActiveTextColor.ToPlatform(),
            VirtualView.FloatingLabelTextColor.ToPlatform()
        });
    }

    /// <summary>
    /// Applies text colors and background tint for the EditText.
    /// </summary>
    private void ApplyTextColors()
    {
        var editText = PlatformView.EditText;
        editText.SetTextColor(VirtualView.TextColor.ToPlatform());
        editText.BackgroundTintList = GetBackgroundColors();
    }

    /// <summary>
    /// Gets background tint colors based on the state of the EditText.
    /// </summary>
    /// <returns>A list of colors for the background tint of the EditText.</returns>
    private ColorStateList GetBackgroundColors()
    {
        // Same state order as the hint colours: focused border colour first, unfocused second.
        return new ColorStateList(new[]
        {
            new[] { global::Android.Resource.Attribute.StateFocused },
            new[] { -global::Android.Resource.Attribute.StateFocused }
        }, new int[]
        {
            VirtualView.BottomBorderFocusedColor.ToPlatform(),
            VirtualView.BottomBorderColor.ToPlatform()
        });
    }

    /// <summary>
    /// Disconnects the handler connected to our entry.
    /// </summary>
    /// <param name="platformView">The entry to disconnect the handler from.</param>
    protected override void DisconnectHandler(TextInputLayout platformView)
    {
        // The focus handler is removed before disposal so no events reach a disposed view.
        platformView.EditText.FocusChange -= OnEditTextFocusChange;
        platformView.Dispose();
        base.DisconnectHandler(platformView);
    }
}

/*
 * Adds four color bindable properties to an Entry, each defaulting to white and binding one way.
 * The class has no layout or drawing code of its own, so these values only take effect through
 * whatever styles, handlers or templates read them. Every property follows the same pattern: a
 * static BindableProperty registration plus a CLR wrapper that reads and writes through GetValue
 * and SetValue.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace DorleVan.Shared.Controls;

public class MaterialEntry : Entry
{
    /// <summary>
    /// Color of the floating label text; the change callback writes the incoming value back to the
    /// wrapper property.
    /// </summary>
    public static readonly BindableProperty FloatingLabelTextColorProperty = BindableProperty.Create(
        propertyName: "FloatingLabelTextColor",
        returnType: typeof(Color),
        declaringType: typeof(MaterialEntry),
        defaultValue: Colors.White,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged:(bindable, oldValue, newValue) => {var control = (MaterialEntry)bindable; control.FloatingLabelTextColor = (Color)newValue; }
        );

    public Color FloatingLabelTextColor { get => (Color)GetValue(FloatingLabelTextColorProperty); set => SetValue(FloatingLabelTextColorProperty, value); }


    /// <summary>
    /// Color of the floating label text while the field is active; same registration pattern as the
    /// property above.
    /// </summary>
    public static readonly BindableProperty FloatingLabelActiveTextColorProperty = BindableProperty.Create(
        propertyName: "FloatingLabelActiveTextColor",
        returnType: typeof(Color),
        declaringType: typeof(MaterialEntry),
        defaultValue: Colors.White,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged:(bindable, oldValue, newValue) => {var control = (MaterialEntry)bindable; control.FloatingLabelActiveTextColor = (Color)newValue; }
        );

    public Color FloatingLabelActiveTextColor { get => (Color)GetValue(FloatingLabelActiveTextColorProperty); set => SetValue(FloatingLabelActiveTextColorProperty, value); }


    /// <summary>
    /// Color of the bottom border line, white unless a style or binding sets it.
    /// </summary>
    public static readonly BindableProperty BottomBorderColorProperty = BindableProperty.Create(
        propertyName: "BottomBorderColor",
        returnType: typeof(Color),
        declaringType: typeof(MaterialEntry),
        defaultValue: Colors.White,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged:(bindable, oldValue, newValue) => {var control = (MaterialEntry)bindable; control.BottomBorderColor = (Color)newValue; }
        );

    public Color BottomBorderColor { get => (Color)GetValue(BottomBorderColorProperty); set => SetValue(BottomBorderColorProperty, value); }


    /// <summary>
    /// Color of the bottom border line while the field has focus.
    /// </summary>
    public static readonly BindableProperty BottomBorderFocusedColorProperty = BindableProperty.Create(
        propertyName: "BottomBorderFocusedColor",
        returnType: typeof(Color),
        declaringType: typeof(MaterialEntry),
        defaultValue: Colors.White,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged:(bindable, oldValue, newValue) => {var control = (MaterialEntry)bindable; control.BottomBorderFocusedColor = (Color)newValue; }
        );

    public Color BottomBorderFocusedColor { get => (Color)GetValue(BottomBorderFocusedColorProperty); set => SetValue(BottomBorderFocusedColorProperty, value); }
}

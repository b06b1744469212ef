/*
 * Adds four colour settings to a Xamarin.Forms Entry: the floating label in its normal and active
 * states, and the bottom border in its normal and focused states. The class stores these values as
 * bindable properties, each defaulting to white, and draws nothing itself.
 */
using Xamarin.Forms;

namespace DorleVan.UI.Controls
{

    public class MaterialEntry : Xamarin.Forms.Entry
    {
        /// <summary>
        /// The registered name is the field name, with its Property suffix. The callback writes the
        /// new value back through the setter, and because it equals the stored value, SetValue
        /// raises no further change.
        /// </summary>
        public static readonly BindableProperty FloatingLabelTextColorProperty = BindableProperty.Create(nameof(FloatingLabelTextColorProperty), typeof(Color),
            typeof(Color), Color.White, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                MaterialEntry materialEntry = (MaterialEntry)bindable;
                materialEntry.FloatingLabelTextColor = (Color) newValue;
            });

        public static readonly BindableProperty FloatingLabelActiveTextColorProperty = BindableProperty.Create(nameof(FloatingLabelActiveTextColorProperty), typeof(Color),
            typeof(Color), Color.White, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                MaterialEntry materialEntry = (MaterialEntry)bindable;
                materialEntry.FloatingLabelActiveTextColor = (Color) newValue;
            });

        /// <summary>
        /// The border colours follow the same pattern as the label colours above, including the
        /// registered name and the write-back callback.
        /// </summary>
        public static readonly BindableProperty BottomBorderColorProperty  = BindableProperty.Create(nameof(BottomBorderColorProperty), typeof(Color), typeof(Color), Color.White, BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            MaterialEntry materialEntry = (MaterialEntry)bindable;
            materialEntry.BottomBorderColor = (Color)newValue;
        });

        public static readonly BindableProperty BottomBorderFocusedColorProperty  = BindableProperty.Create(nameof(BottomBorderFocusedColorProperty), typeof(Color), typeof(Color), Color.White, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                MaterialEntry materialEntry = (MaterialEntry)bindable;
                materialEntry.BottomBorderFocusedColor = (Color) newValue;
            });

        /// <summary>
        /// These wrappers read and write the bindable properties, so bindings and code setters
        /// share one stored value.
        /// </summary>
        public Color FloatingLabelTextColor
        {
            get => (Color)GetValue(FloatingLabelTextColorProperty);
            set => SetValue(FloatingLabelTextColorProperty, value);
        }

        public Color FloatingLabelActiveTextColor
        {
            get => (Color)GetValue(FloatingLabelActiveTextColorProperty);
            set => SetValue(FloatingLabelActiveTextColorProperty, value);
        }

        public Color BottomBorderColor
        {
            get => (Color)GetValue(BottomBorderColorProperty);
            set => SetValue(BottomBorderColorProperty, value);
        }

        public Color BottomBorderFocusedColor
        {
            get => (Color)GetValue(BottomBorderFocusedColorProperty);
            set => SetValue(BottomBorderFocusedColorProperty, value);
        }
    }
}

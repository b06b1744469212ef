/*
 * Renders a MaterialEntry as a Material TextInputLayout wrapping a TextInputEditText, both created
 * when a new element arrives. Colors from the element become focused and unfocused ColorStateLists
 * for the floating label and the field's background tint, and are reapplied when the matching
 * properties change. Text moves into the native field on creation and on Text changes, and back
 * into the element only when the field gains or loses focus.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Google.Android.Material.TextField;
using DorleVan.UI.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Platform;

namespace DorleVan.UI.Droid.Renderers
{
    public class MaterialEntryRenderer : ViewRenderer<MaterialEntry, TextInputLayout>
    {
        TextInputLayout _textInputLayout;
        TextInputEditText _textInputEditText;

        protected override void OnElementChanged(ElementChangedEventArgs<MaterialEntry> e)
        {
            base.OnElementChanged(e);

            // Both native views are built anew for each new element; the layout is the control the
            // renderer hands to Xamarin.Forms.
            if (e.NewElement != null)
            {
                _textInputLayout = new TextInputLayout(Context);
                _textInputEditText = new TextInputEditText(Context);
                // The text appearance comes from an app style resource; no font property of the
                // element is read here.
                _textInputEditText.SetTextAppearance(Resource.Style.AppMediumSizedTextStyle);
                _textInputEditText.Hint = Element.Placeholder;
                _textInputEditText.Text = Element.Text;

                _textInputEditText.FocusChange += OnEditTextFocusChange;

                ApplyHintColors();
                ApplyTextColors();

                _textInputLayout.AddView(_textInputEditText);
                SetNativeControl(_textInputLayout);
            }
        }

        /// <summary>
        /// Fires on both gaining and losing focus; each time the typed text is copied into
        /// Element.Text, so the element sees edits only at focus changes.
        /// </summary>
        void OnEditTextFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            var editText = sender as EditText;
            if (editText != null)
            {
                Element.Text = editText.Text;

                // The background tint is set again on the next pass of the UI loop, after the
                // focus change has been processed.
                editText.Post(() => { editText.BackgroundTintList = GetBackgroundColors(); });
            }
        }

        void ApplyHintColors()
        {
            ColorStateList hintColors = GetHintColors();

            _textInputLayout.HintTextColor = hintColors;
            _textInputLayout.DefaultHintTextColor = hintColors;
            // The end icon is tinted with the active label color in every state.
            _textInputLayout.SetEndIconTintList(ColorStateList.ValueOf(Element.FloatingLabelActiveTextColor.ToAndroid()));
        }

        /// <summary>
        /// The first matching spec wins: the focused color applies while focused, and the negated
        /// state matches any unfocused state, so the two entries cover every case.
        /// </summary>
        ColorStateList GetHintColors()
        {
            return new ColorStateList(
                  new[]
                  {
                    new[] { Android.Resource.Attribute.StateFocused },
                    new[] { -Android.Resource.Attribute.StateFocused }
                  },
                  new[]
                  {
                    (int)Element.FloatingLabelActiveTextColor.ToAndroid(),
                    (int)Element.FloatingLabelTextColor.ToAndroid()
                  });
        }

        void ApplyTextColors()
        {
            _textInputEditText.SetTextColor(Element.TextColor);
            _textInputEditText.BackgroundTintList = GetBackgroundColors();
        }

        /// <summary>
        /// Uses the same two-state pattern as the hint colors, switching the edit field's
        /// background tint between the focused and normal border colors.
        /// </summary>
        ColorStateList GetBackgroundColors()
        {
            return new ColorStateList(
                new[]
                {
                    new[] { Android.Resource.Attribute.StateFocused },
                    new[] { -Android.Resource.Attribute.StateFocused }
                },
                new[]
                {
                    (int)Element.BottomBorderFocusedColor.ToAndroid(),
                    (int)Element.BottomBorderColor.ToAndroid()
                });
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(Element.Text):
                    _textInputEditText.Text = Element.Text;
                    break;
                case nameof(Element.Placeholder):
                    _textInputEditText.Hint = Element.Placeholder;
                    break;
                case nameof(Element.TextColor):
                case nameof(Element.BottomBorderColor):
                case nameof(Element.BottomBorderFocusedColor):
                    ApplyTextColors();
                    break;
                case nameof(Element.PlaceholderColor):
                case nameof(Element.FloatingLabelTextColor):
                case nameof(Element.FloatingLabelActiveTextColor):
                    ApplyHintColors();
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (_textInputEditText != null && !disposing)
            {
                _textInputEditText.FocusChange -= OnEditTextFocusChange;
            }
        }
    }
}

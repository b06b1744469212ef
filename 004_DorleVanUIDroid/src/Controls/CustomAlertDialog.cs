/*
 * Builds an alert dialog from a custom layout with a title, a message, any number of text inputs
 * and any number of buttons. Callers queue input configs and button text/handler pairs, and Show
 * then builds the views from those lists; GetInputTexts reads the typed values back from the built
 * fields. Each button runs its handler and then dismisses the dialog. The click subscriptions are
 * held in a composite disposable that is cleared when the dialog leaves the window.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Models.UserInteraction;
using DorleVan.UI.Resources;

namespace DorleVan.UI.Droid.Controls
{
    public class CustomAlertDialog : Dialog
    {
        /// <summary>
        /// Holds the button click subscriptions; it is cleared on detach so that handlers from an
        /// earlier Show do not remain.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly DisplayMetrics _displayMetrics;
        private readonly IList<DialogInputFieldConfig> _inputFieldConfigs;
        /// <summary>
        /// Kept in step with _defaultButtonClickHandlers: entry i of each list makes up button i.
        /// </summary>
        private readonly IList<string> _defaultButtonTexts;
        private readonly IList<EventHandler> _defaultButtonClickHandlers;

        private TextView _titleLabel;
        private TextView _messageLabel;
        private LinearLayout _inputFieldsContainer;
        private LinearLayout _buttonsContainer;

        public CustomAlertDialog(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public CustomAlertDialog(Context context) : base(context)
        {
            _disposables = new CompositeDisposable();
            // Display density is read once here and converts dp values to pixels for widths and
            // margins.
            _displayMetrics = Context.Resources.DisplayMetrics;
            _inputFieldConfigs = new List<DialogInputFieldConfig>();
            _defaultButtonTexts = new List<string>();
            _defaultButtonClickHandlers = new List<EventHandler>();

            // RequestWindowFeature has to run before SetContentView; the layout brings its own
            // title label.
            RequestWindowFeature((int) WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.dialog_custom_alert);
            InitViews();
            InitColors();
        }

        #region Private members

        private void InitViews()
        {
            _titleLabel = FindViewById<TextView>(Resource.Id.dialog_custom_alert_title);
            _messageLabel = FindViewById<TextView>(Resource.Id.dialog_custom_alert_message);
            _inputFieldsContainer = FindViewById<LinearLayout>(Resource.Id.dialog_custom_alert_inputfields_container);
            _buttonsContainer = FindViewById<LinearLayout>(Resource.Id.dialog_custom_alert_buttons_container);
        }

        private void InitColors()
        {
            var primaryTextColor = ColorsDictionary.KioskText;
            _titleLabel.SetTextColor(primaryTextColor);
            _messageLabel.SetTextColor(primaryTextColor);

            var alertDialogContainer = FindViewById(Resource.Id.dialog_custom_alert_container);
            alertDialogContainer.SetBackgroundColor(ColorsDictionary.KioskBackground);
        }

        #endregion

        #region Public members

        #region Overrides of Dialog

        public override void SetTitle(Java.Lang.ICharSequence title)
        {
            // A null title leaves the label as it was, including its visibility.
            if (title == null) return;
            _titleLabel.Text = title.ToString();
            
            _titleLabel.Visibility = ViewStates.Visible;
        }

        #endregion

        public void SetMessage(string message)
        {
            if (message == null) return;
            _messageLabel.Text = message;
            
            _messageLabel.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Buttons are only recorded here; nothing appears until the next Show.
        /// </summary>
        public void AddDefaultButton(string text, EventHandler clickHandler)
        {
            _defaultButtonTexts.Add(text);
            _defaultButtonClickHandlers.Add(clickHandler);
        }

        /// <summary>
        /// Configs are stored in order, and the fields are built from them on Show.
        /// </summary>
        public void AddInputField(DialogInputFieldConfig config)
        {
            _inputFieldConfigs.Add(config);
        }

        #region Overrides of Dialog

        /// <summary>
        /// Views are rebuilt on every call, so calling Show again replaces the inputs and buttons.
        /// </summary>
        public override void Show()
        {
            // With more than two buttons, the buttons stack vertically in a fixed width of 300 dp,
            // which is 600 pixels at density 2.
            if (ShouldUseVerticalButtons())
            {
                _buttonsContainer.Orientation = Orientation.Vertical;
                _buttonsContainer.LayoutParameters.Width = (int)(300 * _displayMetrics.Density);
            }
            
            // Clearing both containers first keeps repeated Show calls from adding duplicate
            // fields and buttons.
            _inputFieldsContainer.RemoveAllViews();
            _buttonsContainer.RemoveAllViews();
            foreach (var inputFieldConfig in _inputFieldConfigs)
            {
                _inputFieldsContainer.AddView(CreateInputField(inputFieldConfig));
            }

            for (var i = 0; i < _defaultButtonTexts.Count; i++)
            {
                // The layout params follow the same vertical-or-horizontal choice as the
                // container.
                _buttonsContainer.AddView(CreateButton(_defaultButtonTexts[i], _defaultButtonClickHandlers[i]), CreateButtonLayoutParams());
            }
            base.Show();
        }

        #endregion

        private bool ShouldUseVerticalButtons()
        {
            // Two or fewer buttons stay side by side; three or more switch to the vertical layout.
            return _defaultButtonTexts.Count > 2;
        }

        private EditText CreateInputField(DialogInputFieldConfig config)
        {
            // Inflated without a parent, so AddView in Show attaches it with the container's
            // default layout params.
            var view = (EditText) LayoutInflater.From(Context).Inflate(Resource.Layout.dialog_custom_alert_input_field, null);
            view.Text = config.Text;
            view.Hint = config.Placeholder;
            // Secure fields use password text and take precedence over IsNumeric. Otherwise
            // numeric fields get number input and all others get plain text.
            view.InputType = config.IsSecure
                ? InputTypes.ClassText | InputTypes.TextVariationPassword
                : config.IsNumeric
                    ? InputTypes.ClassNumber
                    : InputTypes.ClassText;
            view.Typeface = Typeface.Create("sans-serif-light", TypefaceStyle.Normal);
            view.ApplyBrandingColors();
            return view;
        }

        private Button CreateButton(string buttonText, EventHandler clickHandler)
        {
            var inflater = LayoutInflater.From(Context);
            var button = (Button) inflater.Inflate(Resource.Layout.dialog_custom_alert_button_toolgrey, null);
            button.Text = buttonText;
            button.ApplySecondaryColors();
            // The handler runs before Dismiss, so it sees the dialog still showing; a null handler
            // just dismisses the dialog.
            button.Events().Click
                .Do(x => { clickHandler?.Invoke(button, x); })
                .Do(_ => Dismiss())
                .SubscribeSafe()
                .DisposeWith(_disposables);
            return button;
        }

        private LinearLayout.LayoutParams CreateButtonLayoutParams()
        {
            // Vertical buttons fill the width with 16 dp side margins and 8 dp top and bottom
            // margins. Horizontal buttons wrap their text with 16 dp on every side, which is 32
            // pixels at density 2.
            if (ShouldUseVerticalButtons())
            {
                var verticalParams = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent, 
                    LinearLayout.LayoutParams.WrapContent);
            
                verticalParams.LeftMargin = (int)(16 * _displayMetrics.Density);
                verticalParams.RightMargin = (int)(16 * _displayMetrics.Density);
                verticalParams.TopMargin = (int)(8 * _displayMetrics.Density);
                verticalParams.BottomMargin = (int)(8 * _displayMetrics.Density);
                
                return verticalParams;
            }
            else
            {
                var horizontalParams = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.WrapContent, 
                    LinearLayout.LayoutParams.WrapContent);
                
                horizontalParams.LeftMargin = (int)(16 * _displayMetrics.Density);
                horizontalParams.RightMargin = (int)(16 * _displayMetrics.Density);
                horizontalParams.TopMargin = (int)(16 * _displayMetrics.Density);
                horizontalParams.BottomMargin = (int)(16 * _displayMetrics.Density);
                
                return horizontalParams;
            }
        }
        
        public IEnumerable<string> GetInputTexts()
        {
            for (var i = 0; i < _inputFieldsContainer.ChildCount; i++)
            {
                // Yields one entry per child in display order, and a child that is not an EditText
                // yields null. Before Show there are no children, so the sequence is empty.
                yield return (_inputFieldsContainer.GetChildAt(i) as EditText)?.Text;
            }
        }

        public override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Clearing disposes the current subscriptions and keeps the container usable for a
            // later Show.
            _disposables.Clear();
        }

        #endregion
    }
}

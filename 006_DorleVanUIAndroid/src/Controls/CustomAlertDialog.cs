/*
 * Builds a kiosk-styled modal dialog from a fixed layout. Callers set a title and message, queue
 * input fields and buttons, then call Show, which turns the queued configurations into views.
 * Button texts and handlers live in two parallel lists matched by index. Input configs are
 * inflated in insertion order, so GetInputTexts returns values in the order the fields were added.
 * Each button click runs its handler and then dismisses the dialog; those Rx subscriptions are
 * collected in one CompositeDisposable and cleared when the dialog detaches. With more than two
 * buttons the button row becomes a vertical stack with its own margins.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared;
using DorleVan.Shared.Models.UserInteraction;
using A = Android.Views.View;
using static DorleVan.UI.Android.ColorStyleExtensions;
using Color = Microsoft.Maui.Graphics.Color;

// ReSharper disable once IdentifierTypo
namespace DorleVan.UI.Android.Controls;

public class CustomAlertDialog : Dialog
{
    /// <summary>
    /// Holds every button click subscription created in CreateButton until OnDetachedFromWindow
    /// clears it.
    /// </summary>
    private readonly CompositeDisposable _disposables;
    /// <summary>
    /// Density source used to turn dp values into pixels, e.g. 16 dp at density 2.0 becomes 32 px.
    /// </summary>
    private readonly DisplayMetrics _displayMetrics;
    private readonly IList<DialogInputFieldConfig> _inputFieldConfigs;
    /// <summary>
    /// Kept in step with _defaultButtonClickHandlers: AddDefaultButton appends to both, and Show
    /// pairs entry i of each list.
    /// </summary>
    private readonly IList<string> _defaultButtonTexts;
    private readonly IList<EventHandler> _defaultButtonClickHandlers;

    private TextView? _titleLabel, _messageLabel;
    private LinearLayout? _inputFieldsContainer, _buttonsContainer;

    public CustomAlertDialog(nint handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
    }
    
    public CustomAlertDialog(Context context) : base(context)
    {
        _disposables = [];
        _displayMetrics = Context!.Resources!.DisplayMetrics!;
        _inputFieldConfigs = new List<DialogInputFieldConfig>();
        _defaultButtonTexts = new List<string>();
        _defaultButtonClickHandlers = new List<EventHandler>();

        // The window feature has to be requested before SetContentView adds content, as Android
        // rejects feature requests after that.
        RequestWindowFeature((int)WindowFeatures.NoTitle);

        SetContentView(Resource.Layout.custom_alert);
        
        // Views must be looked up before InitColors, which writes to the title and message labels.
        InitViews();
        
        InitColors();
    }

    private void InitViews()
    {
        _titleLabel = FindViewById<TextView>(Resource.Id.textTitle)!;
        _messageLabel = FindViewById<TextView>(Resource.Id.textMessage)!;
        _inputFieldsContainer = FindViewById<LinearLayout>(Resource.Id.inputContainer)!;
        _buttonsContainer = FindViewById<LinearLayout>(Resource.Id.buttonContainer)!;
    }

    private void InitColors()
    {
        var kioskTextColor = Resources.ColorsDictionary.KioskText;
        _titleLabel!.SetTextColor(kioskTextColor);
        _messageLabel!.SetTextColor(kioskTextColor);
        FindViewById(Resource.Id.root)!.SetBackgroundColor(Resources.ColorsDictionary.KioskBackground);
    }

    public override void SetTitle(Java.Lang.ICharSequence? title)
    {
        // A null title returns early and leaves the label's current text and visibility as they
        // were.
        if (title == null) return;
        
        _titleLabel!.Text = title.ToString();
        _titleLabel.Visibility = ViewStates.Visible;
    }

    public void SetMessage(string? message)
    {
        if (message == null) return;
        _messageLabel!.Text = message;
        _messageLabel.Visibility = ViewStates.Visible;
    }

    public void AddDefaultButton(string text, EventHandler clickHandler)
    {
        _defaultButtonTexts.Add(text);
        _defaultButtonClickHandlers.Add(clickHandler);
    }
    
    public void AddInputField(DialogInputFieldConfig config)
    {
        _inputFieldConfigs.Add(config);
    }

    /// <summary>
    /// Show rebuilds the views on each call, so showing the same instance again replaces every field
    /// and button.
    /// </summary>
    public override void Show()
    {
        // With three or more buttons the container becomes a vertical column 300 dp wide; at
        // density 2.0 that is 600 px.
        if (ShouldUseVerticalButtons())
        {
            _buttonsContainer!.Orientation = Orientation.Vertical;
            _buttonsContainer.LayoutParameters!.Width = (int)(300 * _displayMetrics.Density);
        }
        
        // Clearing both containers first keeps a repeated Show from stacking duplicate fields and
        // buttons.
        _inputFieldsContainer!.RemoveAllViews();
        _buttonsContainer!.RemoveAllViews();
        foreach (var config in _inputFieldConfigs)
        {
            _inputFieldsContainer!.AddView(CreateInputField(config));
        }
        
        for (var i = 0; i < _defaultButtonTexts.Count; i++)
        {
            // Each button gets fresh layout params, because the vertical or horizontal choice
            // depends on the current button count.
            _buttonsContainer!.AddView(CreateButton(_defaultButtonTexts[i], _defaultButtonClickHandlers[i]), CreateButtonLayoutParams());
        }
        
        base.Show();
    }

    private bool ShouldUseVerticalButtons() => _defaultButtonTexts.Count > 2;

    private EditText CreateInputField(DialogInputFieldConfig config)
    {
        var field = (EditText)LayoutInflater.From(Context)!.Inflate(Resource.Layout.custom_alert_textinput, rootView: null)!;
        field.Text = config.Text;
        field.Hint = config.Placeholder;
        // Secure wins over numeric: a config with both flags set becomes a password text field,
        // not a number field.
        field.InputType = config.IsSecure ? InputTypes.ClassText | InputTypes.TextVariationPassword : 
            config.IsNumeric ? InputTypes.ClassNumber : 
            InputTypes.ClassText;
        
        field.Typeface = Typeface.Create("sans-serif-light", TypefaceStyle.Normal);
        field.ApplyBrandingColors();
        
        return field;
    }

    private Button CreateButton(string buttonText, EventHandler clickHandler)
    {
        var inflater = LayoutInflater.From(Context)!;
        var button = (Button) inflater.Inflate(Resource.Layout.custom_alert_button, rootView: null)!;
        button.Text = buttonText;
        button.ApplySecondaryColors();
        // The handler runs with the button as sender, and then the dialog dismisses itself, so
        // handlers need not call Dismiss.
        button.Events().Click
            .Do(x => clickHandler?.Invoke(button, x))
            .Do(_ => Dismiss())
            .SubscribeSafe()
            .DisposeWith(_disposables);
        
        return button;
    }

    private LinearLayout.LayoutParams CreateButtonLayoutParams()
    {
        // Vertical buttons fill the column width with 16 dp side margins and 8 dp top and bottom
        // margins; horizontal buttons wrap their text with 16 dp on every side.
        if (ShouldUseVerticalButtons())
        {
            var verticalParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            verticalParams.LeftMargin = (int)(16 * _displayMetrics.Density);
            verticalParams.RightMargin = (int)(16 * _displayMetrics.Density);
            verticalParams.TopMargin = (int)(8 * _displayMetrics.Density);
            verticalParams.BottomMargin = (int)(8 * _displayMetrics.Density);
            return verticalParams;
        }
        var horizontalParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
        horizontalParams.LeftMargin = (int)(16 * _displayMetrics.Density);
        horizontalParams.RightMargin = (int)(16 * _displayMetrics.Density);
        horizontalParams.TopMargin = (int)(16 * _displayMetrics.Density);
        horizontalParams.BottomMargin = (int)(16 * _displayMetrics.Density);
        return horizontalParams;
    }

    public IEnumerable<string> GetInputTexts()
    {
        // Reads the fields lazily from the container, in the order Show added them. Before the
        // first Show it yields nothing, and a child that is not an EditText yields null.
        for (var i = 0; i < _inputFieldsContainer!.ChildCount; i++)
        {
            yield return (_inputFieldsContainer.GetChildAt(i) as EditText)?.Text!;
        }
    }

    /// <summary>
    /// Releases the button click subscriptions once the dialog leaves the window; clearing keeps the
    /// container usable for a later Show.
    /// </summary>
    public override void OnDetachedFromWindow()
    {
        base.OnDetachedFromWindow();
        _disposables.Clear();
    }
}

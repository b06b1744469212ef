/*
 * Builds a clickable vertical stack of an IconView above a text label, inflated from a layout and
 * filled from the icon and text XML attributes. Either part is hidden when its string is empty.
 * The Icon and Text setters keep the stored value, the view and its visibility in step. Setting
 * Text also updates the accessibility label.
 */
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using View = Android.Views.View;
using DorleVan.UI.Android.ViewUtils;

namespace DorleVan.UI.Android.Controls;

public class IconTextButton : LinearLayout
{
    private IconView? _iconView;
    private TextView? _textLabel;
    private string? _icon;
    private string? _text;

    public IconTextButton(nint handle, JniHandleOwnership ownership) : base(handle, ownership) { }
    public IconTextButton(Context context) : base(context) => Initialize(context);
    public IconTextButton(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        // Attributes are read before Initialize because Initialize copies _icon and _text into the
        // views.
        HandleInitAttributeSet(context, attrs);
        Initialize(context);
    }
    
    public IconTextButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
        HandleInitAttributeSet(context, attrs);
        Initialize(context);
    }
    
    private void HandleInitAttributeSet(Context context, IAttributeSet attrs)
    {
        var attributesArray = context.Theme!.ObtainStyledAttributes(attrs, Resource.Styleable.IconTextButton, 0, 0)!;
        try
        {
            _icon = attributesArray.GetString(Resource.Styleable.IconTextButton_icon);
            _text = attributesArray.GetString(Resource.Styleable.IconTextButton_text);
        }
        finally
        {
            // The styled attribute array is recycled in finally, so it is returned even if reading
            // throws.
            attributesArray.Recycle();
        }
    }

    private void Initialize(Context context)
    {
        Inflate(context, Resource.Layout.icon_text_button, this);
        Orientation = global::Android.Widget.Orientation.Vertical;
        SetGravity(GravityFlags.Center);
        Clickable = true;
        InitIconView();
        InitTextLabel();
    }

    private void InitIconView()
    {
        var density = Resources!.DisplayMetrics!.Density;
        _iconView = FindViewById<IconView>(Resource.Id.iconView)!;
        _iconView.LayoutParameters!.Width = (int) (density * 44);
        // The icon is 44 dp wide. It is 44 dp tall on phone screens and 32 dp tall elsewhere, e.g.
        // 88 by 64 px at density 2.0 on a non-phone screen.
        _iconView.LayoutParameters!.Height = (int) (density * (base.Context!.IsPhoneScreen() ? 44 : 32));
        _iconView.Icon = _icon;
        _iconView.Visibility = string.IsNullOrEmpty(_icon) ? ViewStates.Gone : ViewStates.Visible;
        // The icon takes no clicks itself, so taps on it reach this clickable container.
        _iconView.Clickable = false;
    }

    private void InitTextLabel()
    {
        _textLabel = FindViewById<TextView>(Resource.Id.textLabel)!;
        _textLabel.Text = _text;
        
        HandleTextVisibility();
    }

    private void HandleTextVisibility()
    {
        _textLabel!.Visibility = string.IsNullOrEmpty(_text) ? ViewStates.Gone : ViewStates.Visible;
    }

    public void SetAccessibilityLabel(string label) => AccessibilityExtensions.SetAccessibilityLabel(this, $"{label}, Button");

    public string? Icon
    {
        get => _iconView!.Icon;
        // Changing the icon here also updates its visibility, as in InitIconView.
        set
        {
            _icon = value;
            _iconView!.Icon = value;
            _iconView.Visibility = string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible;
        }
    }

    public string? Text
    {
        get => _textLabel!.Text;
        set
        {
            _text = value;
            _textLabel!.Text = value;
            HandleTextVisibility();
            // The label gets a ", Button" suffix, so a Text of "Save" becomes "Save, Button"; a
            // null Text yields just ", Button".
            SetAccessibilityLabel(value!);
        }
    }

    public ViewStates TextVisibility
    {
        get => _textLabel!.Visibility;
        // Sets visibility directly; a later Text assignment recomputes it from whether the text is
        // empty.
        set => _textLabel!.Visibility = value;
    }

    /// <summary>
    /// One color state list tints the icon and colors the label.
    /// </summary>
    public ColorStateList IconTextColor
    {
        set
        {
            _iconView!.ImageTintList = value;
            _textLabel!.SetTextColor(value);
        }
    }
}

/*
 * Draws a widget button as an icon on an oval background over a larger "sonar" ring. The ring can
 * pulse outward and fade. AnimateIn pops the view in with a slight random delay, then starts the
 * pulse. IconType chooses the glyph from a fixed table of type names. ToggleProgressAnimation
 * temporarily swaps in a spinning glyph and restores the type glyph afterwards. All child views
 * and the animator are built in Initialize, which only the context constructors call.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Java.Util;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;
using DorleVan.UI.Resources;
using RelativeLayout = Android.Widget.RelativeLayout;

namespace DorleVan.UI.Android.Controls;

public class WidgetIconView: RelativeLayout
{
	/// <summary>
	/// Sizes in dip, converted with ToDip when applied; the duration is in milliseconds per pulse.
	/// </summary>
	private const int SonarSize = 30;
	private const int IconSize = 20;
	private const int IconPadding = 10;
	private const int AnimationDuration = 1500;
	
	private string _iconType;
	private bool _isAnimatingProgress;
	
	private IconView _sonar;
	private IconView _icon;
	
	private ObjectAnimator _sonarAnimator;
		
	public WidgetIconView(IntPtr handle, JniHandleOwnership ownership)
		: base(handle, ownership)
	{
	}

	public WidgetIconView(Context context)
		: base(context)
	{
		Initialize(context);
	}
	
	public WidgetIconView(Context context, IAttributeSet attrs)
		: base(context, attrs)
	{
		Initialize(context);
	}

	public WidgetIconView(Context context, IAttributeSet attrs, int defStyle)
		: base(context, attrs, defStyle)
	{
		Initialize(context);
	}

	private void Initialize(Context context)
	{
		InitSonar(context);
		InitIcon(context);
		InitSonarAnimator();
	} 

	private void InitSonar(Context context)
	{
		var lp = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		_sonar = new IconView(context);
		lp.AddRule(LayoutRules.CenterInParent);
		_sonar.LayoutParameters = lp;
		_sonar.IconSize = SonarSize.ToDip(context);
		_sonar.SetTintColor(ColorsDictionary.ReaderWidgetButtonSonar);
		_sonar.Icon = Context.GetString(Resource.String.fa_circle_thin);
		_sonar.Clickable = false;
		// Added before the icon, so the ring is drawn behind it; both are centred in the layout.
		AddView(_sonar);
	}
	
	private void InitIcon(Context context)
	{
		var lp = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		int iconPaddingPx = IconPadding.ToDip(context);
		
		_icon = new IconView(context);
		lp.AddRule(LayoutRules.CenterInParent);
		_icon.LayoutParameters = lp;
		_icon.IconSize = IconSize.ToDip(context);
		_icon.SetTintColor(ColorsDictionary.ReaderWidgetButtonIcon);
		Microsoft.Maui.Controls.Platform.ViewExtensions.SetBackground(_icon, CreateIconBackground());
		// The padding is what makes the oval background show as a disc around the glyph.
		_icon.SetPadding(iconPaddingPx, iconPaddingPx, iconPaddingPx, iconPaddingPx);
		_icon.Clickable = false;
		AddView(_icon);
	}

	private static Drawable CreateIconBackground()
	{
		var background = new GradientDrawable();
		background.SetShape(ShapeType.Oval);
		background.SetSize(IconPadding, IconPadding);
		background.SetColor(ColorsDictionary.ReaderWidgetButtonBackground.ToAndroid());
		return background;
	}

	private void InitSonarAnimator()
	{
		var scaleXAnimator = PropertyValuesHolder.OfFloat("scaleX", 1, 2);
		var scaleYAnimator = PropertyValuesHolder.OfFloat("scaleY", 1, 2);
		var alphaAnimator = PropertyValuesHolder.OfFloat("alpha", 1, 0);

		_sonarAnimator = ObjectAnimator.OfPropertyValuesHolder(_sonar, scaleXAnimator, scaleYAnimator, alphaAnimator);
		// One run plus 2 repeats gives 3 pulses, 4.5 s in total, each doubling the ring's size
		// while fading it out.
		_sonarAnimator.RepeatCount = 2;
		_sonarAnimator.SetDuration(AnimationDuration);
		// Restores the ring's scale and opacity after the last pulse so it is visible again at
		// rest.
		_sonarAnimator.AnimationEnd += (sender, e) =>
		{
			_sonar.Alpha = 1;
			_sonar.ScaleX = 1;
			_sonar.ScaleY = 1;
		};
	}

	public void AnimateIn()
	{
		ScaleX = 0;
		ScaleY = 0;
		
		// Starts from zero scale and grows to full size with an overshoot. A random 0–199 ms delay
		// staggers several icons, and the sonar pulse follows once the pop-in ends.
		Animate()?.ScaleX(1)?.ScaleY(1)?.SetStartDelay(new Java.Util.Random().NextInt(200)).SetInterpolator(new global::Android.Views.Animations.OvershootInterpolator())?.WithEndAction(AnimateSonar);
	}

	public void AnimateSonar()
	{
		AnimateSonarWithDelay(0);
	}

	private void AnimateSonarWithDelay(int delay)
	{
		// A call during a running pulse is ignored rather than restarting it.
		if (!_sonarAnimator.IsRunning)
		{
			_sonarAnimator.StartDelay = delay;
			_sonarAnimator.Start();
		}
	}

	private int GetWidgetIconResId(string iconType)
	{
		// Any unlisted or null type, including one never set, falls back to the globe glyph.
		return iconType switch
		{
			"image" => Resource.String.fa_file_image,
			"text" => Resource.String.fa_file_text,
			"audio" => Resource.String.fa_audio,
			"video" => Resource.String.fa_file_video,
			"email" => Resource.String.fa_envelope,
			"maps" => Resource.String.fa_map,
			"gallery" => Resource.String.fa_images,
			"youtube" => Resource.String.fa_youtube,
			"classic" => Resource.String.fa_rss,
			"page" => Resource.String.fa_file,
			"url" => Resource.String.fa_globe,
			"play" => Resource.String.fa_play,
			"pause" => Resource.String.fa_pause,
			
			_ => Resource.String.fa_globe,
		};
	}

	/// <summary>
	/// Turning progress off restores the glyph for the last IconType, so the type should be set
	/// before the spinner is toggled.
	/// </summary>
	public void ToggleProgressAnimation(bool isAnimating)
	{
		_isAnimatingProgress = isAnimating;

		if (_isAnimatingProgress)
		{
			_icon.Icon = Context?.GetString(Resource.String.fa_circle_o_notch);
			_icon.StartRotateAnimation();
		}
		else
		{
			_icon.Icon = Context?.GetString(GetWidgetIconResId(_iconType));
			_icon.StopRotateAnimation();
		}
	}

	public string IconType
	{
		// Write-only; it takes effect immediately by replacing the displayed glyph, even while the
		// spinner is showing.
		set
		{
			_iconType = value;
			_icon.Icon = Context?.GetString(GetWidgetIconResId(_iconType));
		}
	}
}

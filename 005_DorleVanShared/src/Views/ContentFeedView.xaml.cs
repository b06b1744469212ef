using ScrolledEventArgs = DorleVan.Shared.Models.CustomEventArgs.ScrolledEventArgs;
using System;
using System.Drawing;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Controls.EventArgs;
using DorleVan.Shared.Models.CustomEventArgs;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Resources;
using ReactiveUI;
using ReactiveUI.Maui;
using Color = Microsoft.Maui.Graphics.Color;
using Point = Microsoft.Maui.Graphics.Point;

namespace DorleVan.Shared.Views;

public partial class ContentFeedView : ContentViewBase<IContentFeedViewModel>
{
	private IDisposable _colorsDisposable;

	public ContentFeedView(IContentFeedViewModel viewModel, Action<bool> closeAction) : base(closeAction)
	{
		BindingContext = viewModel;

		InitializeComponent();
		
		InitColors();
		
		WebView.ShouldInterceptFunc = viewModel.ShouldInterceptFunc;
		
		this.WhenActivated(disposables =>
		{
			MessageBus.Current
				.Listen<ContentItemScrolledSignal>()
				.Select(x => x.Scroll.Direction)
				.DistinctUntilChanged()
				.Skip(TimeSpan.FromMilliseconds(500))
				.Subscribe(HandleShowingTopBar)
				.DisposeWith(disposables);
			
			this
				.WhenAnyValue(x => x.ViewModel!.TextZoom)
				.WhereGreaterZero()
				.CombineLatest(WaitForPageLoadFinished(), (x, _) => x)
				.ObserveOn(Schedulers.MainScheduler)
				.Do(x => WebView.TextZoom = x)
				.Do(_ => WebView.IsVisible = true)
				.SubscribeSafe()
				.DisposeWith(disposables);
		});
	}

	private void InitColors()
	{
		_colorsDisposable = ColorsDictionary.ColorChangedSignals
			// on first display, there is no message, therefore start with manual signal
			.StartWith(Unit.Default)
			.ObserveOn(Schedulers.MainScheduler)
			.SubscribeSafe(_ =>
			{
				var backgroundColor = ColorsDictionary.ContentTopBarBackground;
				var textColor = ColorsDictionary.ContentTopBarText;
				
				BackgroundColor = backgroundColor;
				
				TopBarBackground.BackgroundColor = backgroundColor;
				
				WebView.BackgroundColor = backgroundColor;
				
				TitleLabel.TextColor = textColor;

				KioskButton.TintColorBase = textColor;
				BackButton.TintColorBase = textColor;
				ActionsButton.TintColorBase = textColor;
				
				ActionsDropDown.BackgroundColor = backgroundColor;
				
				IncreaseTextIcon.TintColor = textColor;
				IncreaseTextLabel.TextColor = textColor;
				IncreaseTextDivider.BackgroundColor = textColor;
				
				DecreaseTextIcon.TintColor = textColor;
				DecreaseTextLabel.TextColor = textColor;
				DecreaseTextDivider.BackgroundColor = textColor;
				
				DarkModeOnIcon.TintColor = textColor;
				DarkModeOnLabel.TextColor = textColor;
				
				DarkModeOffIcon.TintColor = textColor;
				DarkModeOffLabel.TextColor = textColor;
			});
	}

	private async void HandleShowingTopBar(ScrollDirection scrollDirection)
	{
		if (scrollDirection == ScrollDirection.Up && TopBar.TranslationY < 0)
		{
			await TopBar.TranslateTo(TopBar.X, 0, 250);
		}

		if (scrollDirection == ScrollDirection.Down && TopBar.TranslationY == 0)
		{
			await TopBar.TranslateTo(TopBar.X, -TopBar.Height, 250);
		}
	}

	private IObservable<Unit> WaitForPageLoadFinished()
	{
		if (ProgressIndicator.IsRunning is false)
		{
			// already finished
			return Observables.Unit;
		}
		
		// race between done and failed
		return Observable.Merge(
				Observable.FromEventPattern(WebView, nameof(WebView.PageLoadFinished)),
				Observable.FromEventPattern(WebView, nameof(WebView.PageLoadFailed)))
			.FirstAsync()
			.ToSignal(); // discard args
	}

	private void OnClickToggleActionsDropDown(object sender, EventArgs e)
	{
		if (ActionsDropDown.IsVisible)
		{
			AnimateActionsDropDownOutAsync().Ignore();
		}
		else
		{
			AnimateActionsDropDownInAsync().Ignore();
		}
	}

	private async Task AnimateActionsDropDownOutAsync()
	{
		await Task.WhenAll(
			ActionsDropDown.FadeTo(0, 150),
			ActionsDropDown.ScaleTo(0.7, 150));

		ActionsDropDown.IsVisible = false;
		TopBar.GestureRecognizers.Clear();
		ActionsDropDownCloseButton.IsVisible = false;
	}

	private async Task AnimateActionsDropDownInAsync()
	{
		ApplyDropdownDividerColorWorkaround();
		
		ActionsDropDown.Opacity = 0;
		ActionsDropDown.Scale = 0.7;

		ActionsDropDown.IsVisible = true;
		
		ActionsDropDownCloseButton.IsVisible = true;
		TopBar.GestureRecognizers.Add(new TapGestureRecognizer
		{
			Command = new Command(() => AnimateActionsDropDownOutAsync().Ignore())
		});
		
		await Task.WhenAll(
			ActionsDropDown.FadeTo(1, 150),
			ActionsDropDown.ScaleTo(1, 150));
	}

	/// <summary>
	/// Without this line, the dividers won't be shown.
	/// Probably a bug in MAUI where we should wait until the visual element is initialized before we set the color of a box view.
	/// This happens sometimes. If this is not the case on your platform you can just remove the workaround code.
	/// </summary>
	private void ApplyDropdownDividerColorWorkaround()
	{
#if IOS
		IncreaseTextDivider.BackgroundColor = IncreaseTextLabel.TextColor;
		DecreaseTextDivider.BackgroundColor = DecreaseTextLabel.TextColor;
#endif
	}

	private void OnPageLoadFinished(object sender, EventArgs e)
	{
		ProgressIndicator.IsRunning = false;
	}

	private void OnPageLoadFailed(object sender, EventArgs e)
	{
		ProgressIndicator.IsRunning = false;
	}

	private void OnUrlIntercepted(object sender, UrlInterceptedEventArgs e)
	{
		ViewModel?.HandleUrlInterception(e.UrlInterception);
	}

	private void OnScrolled(object sender, ScrolledEventArgs e)
	{
		MessageBus.Current.SendMessage(new ContentItemScrolledSignal(e));
	}

	public override Task CloseViewAsync(bool isAnimated = true)
	{
		_colorsDisposable?.Dispose();
		return base.CloseViewAsync(isAnimated);
	}

	protected override void CleanupView()
	{
		base.CleanupView();
		WebView?.Handler?.DisconnectHandler();
	}
}

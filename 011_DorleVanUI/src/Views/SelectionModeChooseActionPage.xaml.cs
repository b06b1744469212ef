/*
 * Shows up to four action buttons arranged left, right, bottom and top, and reports the chosen
 * action to a callback. The constructor copies the actions and gives each visible button an icon.
 * It then starts an entrance animation that slides the buttons in from the screen edges. Tapping a
 * button or the background plays the reverse animation. Only after that does it pass the chosen
 * SelectionMode, cast to int, to the callback; the background reports None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorleVan.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectionMode = DorleVan.Models.SelectionMode;

namespace DorleVan.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectionModeChooseActionPage : ContentPage
	{
		readonly Action<int> _onResultAction;
		readonly IList<SelectionMode> _selectionActions;

		public SelectionModeChooseActionPage(IEnumerable<SelectionMode> selectionActions, Action<int> onResultAction)
		{
			// Copied once, so each button's index into this list stays fixed while the page is
			// open.
			_selectionActions = selectionActions.ToList();
			_onResultAction = onResultAction;

			InitializeComponent();
			InitButtons();

			AnimateViewsInAsync().Ignore();
		}

		void InitButtons()
		{
			// This order (Left, Right, Bottom, Top) must match the indexes used by the click
			// handlers at the end of the class.
			var buttons = new[] {ButtonLeft, ButtonRight, ButtonBottom, ButtonTop};

			for (var x = 0; x < _selectionActions.Count; x++)
			{
				var button = buttons[x];
				button.Icon = GetIcon(_selectionActions[x]);
				button.IsVisible = true;
			}
		}

		/// <summary>
		/// Any other mode, including None, throws ArgumentException, so the constructor fails on an
		/// unsupported action.
		/// </summary>
		static string GetIcon(SelectionMode selectionAction) =>
			selectionAction switch
			{
				SelectionMode.Delete => "ic_trash2",
				SelectionMode.Share => "ic_share2",
				SelectionMode.Mail => "ic_widget_email",
				_ => throw new ArgumentException($"Selection action {selectionAction} is not supported")
			};

		Task AnimateViewsInAsync()
		{
			Opacity = 0;
			TranslationY = 8;

			return Task.WhenAll(
				this.FadeTo(1, 250),
				this.TranslateTo(0, 0, 250),
				AnimateButtonsInAsync()
			);
		}

		Task AnimateButtonsInAsync()
		{
			var displayInfo = DeviceDisplay.MainDisplayInfo;

			// Half the screen width in device-independent units, minus one button's width. For
			// example, 1080 px at density 3 gives 180, and with a 60-wide button the offset is
			// 120.
			var translate = displayInfo.Width / 2.0 / displayInfo.Density - ButtonLeft.Width;

			ButtonLeft.TranslationX = -translate;
			ButtonRight.TranslationX = translate;
			ButtonTop.TranslationY = -translate;
			ButtonBottom.TranslationY = translate;

			return Task.WhenAll(
				ButtonLeft.TranslateTo(0, 0, 250, Easing.SinIn),
				ButtonRight.TranslateTo(0, 0, 250, Easing.SinIn),
				ButtonTop.TranslateTo(0, 0, 250, Easing.SinIn),
				ButtonBottom.TranslateTo(0, 0, 250, Easing.SinIn)
			);
		}

		async void OnClickBackground(object sender, EventArgs e) => await CloseAsync(SelectionMode.None);

		async Task CloseAsync(SelectionMode selectedAction)
		{
			// The exit animation finishes before the callback runs, so the caller gets the result
			// only after the page has faded out.
			await AnimateViewsOutAsync();
			_onResultAction.Invoke((int) selectedAction);
		}

		Task AnimateViewsOutAsync() => Task.WhenAll(
			this.FadeTo(0, 250),
			AnimateButtonsOutAsync()
		);

		Task AnimateButtonsOutAsync()
		{
			var displayInfo = DeviceDisplay.MainDisplayInfo;

			var translate = displayInfo.Width / 2.0 / displayInfo.Density - ButtonLeft.Width;

			return Task.WhenAll(
				ButtonLeft.TranslateTo(-translate, 0, 250, Easing.SinOut),
				ButtonRight.TranslateTo(translate, 0, 250, Easing.SinOut),
				ButtonTop.TranslateTo(0, -translate, 250, Easing.SinOut),
				ButtonBottom.TranslateTo(0, translate, 250, Easing.SinOut)
			);
		}

		async void OnClickButtonLeft(object sender, EventArgs e) => await CloseAsync(_selectionActions[0]);
		async void OnClickButtonRight(object sender, EventArgs e) => await CloseAsync(_selectionActions[1]);
		async void OnClickButtonBottom(object sender, EventArgs e) => await CloseAsync(_selectionActions[2]);
		async void OnClickButtonTop(object sender, EventArgs e) => await CloseAsync(_selectionActions[3]);
	}
}

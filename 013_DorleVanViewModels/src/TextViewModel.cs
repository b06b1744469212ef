/*
 * Builds HTML for a text widget by filling the app's CSS template with the widget's content and
 * the user's font size. While the view model is active, it republishes the result through HtmlText
 * each time the font size setting emits. Repositories come from the caller or, when omitted, from
 * Splat's locator.
 */
namespace DorleVan.ViewModels
{
	using System;
	using System.Reactive.Concurrency;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using Contracts.Repositories;
	using Contracts.ViewModels;
	using Models.Editions.Widgets;
	using ReactiveUI.Fody.Helpers;
	using Splat;

	public sealed class TextViewModel : ViewModelBase, ITextViewModel
	{
		private readonly Widget _widget;
		private readonly IAppSettingsRepository _appSettingsRepository;
		private readonly IUserSettingsRepository _userSettingsRepository;

		public TextViewModel(
			Widget widget,
			IAppSettingsRepository appSettingsRepository = null,
			IUserSettingsRepository userSettingsRepository = null,
			IScheduler eventLoopScheduler = null)
			: base(eventLoopScheduler)
		{
			_widget = widget;
			_appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
			_userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();

			Initialize();
		}

		protected override void OnActivated(CompositeDisposable disposables)
		{
			// For each emitted size, say 14, the content placeholder is replaced first, then the
			// font placeholder becomes "14px". The subscription ends with the activation's
			// disposables.
			_userSettingsRepository.GetTextWidgetFontSize()
			                       .Select(x => _appSettingsRepository.HtmlCssTemplate
			                                                          .Replace(_appSettingsRepository.ContentPlaceHolder, _widget.Content)
			                                                          .Replace(_appSettingsRepository.FontSizePlaceHolder, x + "px"))
			                       .ToPropertyEx(this, x => x.HtmlText)
			                       .DisposeWith(disposables);
		}

		/// <summary>
		/// ReactiveUI.Fody generates the backing for this getter-only property, which ToPropertyEx
		/// fills.
		/// </summary>
		[ObservableAsProperty]
		public string HtmlText { get; }
	}
}

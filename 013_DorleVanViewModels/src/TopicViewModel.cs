/*
 * Represents one topic tile. The constructor fills any missing dependency from the Splat locator,
 * fixes the tile height and builds a sized image URL once. Running SetCurrentCategoryCommand maps
 * the topic's category type string to a main tab and sends a tab-selection message on the bus.
 * Then, 300 ms later on the binding scheduler, it sets that category as current in the matching
 * repository. Equality and hashing use only height, title and the two display flags.
 */
using System;
using System.Reactive.Concurrency;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using DorleVan.Models.Categories.Topics;
using DorleVan.Models.Signals;
using DorleVan.Utility;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;

namespace DorleVan.ViewModels
{
	public sealed class TopicViewModel : ITopicViewModel
	{
		private readonly Topic _topic;
		private readonly TopicSettings _topicSettings;
		private readonly IArticleCategoriesRepository _articleCategoriesRepository;
		private readonly ICoverCategoriesRepository _coverCategoriesRepository;
		private readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
		private readonly IMessageBus _messageBus;
		private readonly IScheduler _bindingScheduler;

		public double Height { get; }
		public string ImageUrl { get; }
		public string Title => _topic.CategoryName;
		public bool ShowsGradient => _topicSettings.IsGradientEnabled;
		public bool ShowsTitle => _topicSettings.IsGradientTextEnabled;

		public TopicViewModel
		(
			Topic topic,
			TopicSettings topicSettings,
			double height,
			IArticleCategoriesRepository articleCategoriesRepository = null,
			ICoverCategoriesRepository coverCategoriesRepository = null,
			IKioskFileCategoriesRepository kioskFileCategoriesRepository = null,
			IMessageBus messageBus = null,
			IScheduler bindingScheduler = null
		)
		{
			_topic = topic;
			_topicSettings = topicSettings;

			_messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
			_articleCategoriesRepository = articleCategoriesRepository ?? Locator.Current.GetService<IArticleCategoriesRepository>();
			_coverCategoriesRepository = coverCategoriesRepository ?? Locator.Current.GetService<ICoverCategoriesRepository>();
			_kioskFileCategoriesRepository = kioskFileCategoriesRepository ?? Locator.Current.GetService<IKioskFileCategoriesRepository>();
			_bindingScheduler = bindingScheduler ?? Locator.Current.GetService<DorleVan.Contracts.Services.Scheduler.ISchedulerService>().BindingScheduler;

			SetCurrentCategoryCommand = ReactiveCommand.Create(HandleSetCurrentCategory);

			Height = height;
			// This must come after the Height assignment, because BuildImageUrl reads Height
			// through GetItemHeight.
			ImageUrl = BuildImageUrl();
		}

		private string BuildImageUrl()
		{
			// When no CDN base is configured, no builder is created and ImageUrl stays empty.
			if (!CdnUrlBuilder.HasCdnUrl())
			{
				return "";
			}

			var builder = new CdnUrlBuilder();

			return builder
				.SetUrl(_topic.ImageUrl)
				.SetWidth(GetItemWidth())
				.SetHeight(GetItemHeight())
				.SetAspect("topic")
				.SetGravity(_topic.Gravity)
				.Build()
			;
		}

		private void HandleSetCurrentCategory()
		{
			// Matching is on exact type strings. Any other value, including null, falls to default
			// and does nothing, so neither the tab nor the category changes.
			switch (_topic.CategoryType)
			{
				case "ArticleCategory":
					SetCurrentCategory(MainViewTab.Articles, () => _articleCategoriesRepository.SetCurrentCategory(_topic.CategoryId));
					break;
				case "CoverCategory":
					SetCurrentCategory(MainViewTab.Covers, () => _coverCategoriesRepository.SetCurrentCategory(_topic.CategoryId));
					break;
				case "KioskFileCategory":
					SetCurrentCategory(MainViewTab.KioskFiles, () => _kioskFileCategoriesRepository.SetCurrentCategory(_topic.CategoryId));
					break;
				default:
					break;
			}
		}

		private void SetCurrentCategory(MainViewTab tab, Action setCategory)
		{
			// The tab message is sent first. The category change is only queued with a due time,
			// so it runs after the message and not inside this call.
			_messageBus.SendMessage(new SelectMainViewTabSignal(tab));

			_bindingScheduler.Schedule
			(
				TimeSpan.FromMilliseconds(300),
				setCategory
			);
		}

		private static int GetItemWidth()
		{
			// On Android the pixel width is divided by density, e.g. 1080 / 2.75 truncates to 392.
			// Other platforms use the raw width.
			return (int)(DeviceDisplay.MainDisplayInfo.Width / (DeviceInfo.Platform == DevicePlatform.Android ? DeviceDisplay.MainDisplayInfo.Density : 1));
		}

		private int GetItemHeight()
		{
			// This is the inverse of the width rule: Android keeps Height as given, and other
			// platforms multiply it by density, e.g. 130 at density 3 gives 390.
			return (int)(Height * (DeviceInfo.Platform == DevicePlatform.Android ? 1 : DeviceDisplay.MainDisplayInfo.Density));
		}

		public override int GetHashCode() => (Height, Title, ShowsTitle, ShowsGradient).GetHashCode();

		public override bool Equals(object obj)
		{
			// Any ITopicViewModel implementation is accepted. Image URL and category are not
			// compared, so two topics with equal title, height and flags count as equal.
			return obj is ITopicViewModel other
			       && (Height, Title, ShowsTitle, ShowsGradient).Equals((other.Height, other.Title, other.ShowsTitle, other.ShowsGradient));
		}

		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SetCurrentCategoryCommand { get; }
	}
}

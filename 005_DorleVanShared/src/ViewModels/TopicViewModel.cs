/*
 * Represents one topic tile. It reads the title and gradient flags from the topic and its
 * settings, builds a sized CDN image URL once in the constructor, and exposes a command that asks
 * the main view, through the message bus, to switch to the tab matching the topic's category type.
 * Any dependency not passed in is resolved from the Splat locator. Equality and hashing use only
 * height, title and the two display flags, so tiles for different topics with the same name,
 * height and settings compare equal.
 */
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Concurrency;
using DorleVan.Utility;

namespace DorleVan.Shared.ViewModels;

public sealed class TopicViewModel : ITopicViewModel
{
    private readonly Models.Categories.Topics.Topic _topic;
    private readonly Models.Categories.Topics.TopicSettings _topicSettings;
    private readonly IMessageBus _messageBus;
    private readonly IScheduler _bindingScheduler;

    public TopicViewModel(
        Models.Categories.Topics.Topic topic,
        Models.Categories.Topics.TopicSettings topicSettings,
        double height,
        IMessageBus messageBus = null,
        IScheduler bindingScheduler = null)
    {
        _topic = topic;
        _topicSettings = topicSettings;
        _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
        _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<Services.Scheduler.ISchedulerService>().BindingScheduler;
        SetCurrentCategoryCommand = ReactiveCommand.Create(HandleSetCurrentCategory);
        // Height must be assigned before ImageUrl is built, because GetItemHeight reads it; in the
        // other order the image would be requested with a height of zero.
        Height = height;
        ImageUrl = BuildImageUrl();
    }

    private string BuildImageUrl()
    {
        // When CdnUrlBuilder reports no CDN URL, ImageUrl is the empty string rather than null.
        if (!CdnUrlBuilder.HasCdnUrl())
        {
            return "";
        }

        return new CdnUrlBuilder()
            .SetUrl(_topic.ImageUrl)
            .SetWidth(GetItemWidth())
            .SetHeight(GetItemHeight())
            .SetAspect("topic")
            .SetGravity(_topic.Gravity)
            .Build();
    }

    private void HandleSetCurrentCategory()
    {
        string categoryType = _topic.CategoryType;

        // Any category type other than these three sends no message, so the command does nothing
        // for it.
        if (categoryType == "ArticleCategory")
        {
            _messageBus.SendMessage(new Models.Signals.SelectMainViewTabSignal(Models.TabType.Articles, _topic.CategoryId));
        }
        else if (categoryType == "CoverCategory")
        {
            _messageBus.SendMessage(new Models.Signals.SelectMainViewTabSignal(Models.TabType.Covers, _topic.CategoryId));
        }
        else if (categoryType == "KioskFileCategory")
        {
            _messageBus.SendMessage(new Models.Signals.SelectMainViewTabSignal(Models.TabType.Files, _topic.CategoryId));
        }
    }

    private static int GetItemWidth()
    {
        // On Android the screen width is divided by density: for example, 1080 at density 2.625
        // gives 411. Elsewhere the raw width is used, truncated to int.
        return (int)(DeviceDisplay.MainDisplayInfo.Width / (DeviceInfo.Platform == DevicePlatform.Android ? DeviceDisplay.MainDisplayInfo.Density : 1));
    }

    private int GetItemHeight()
    {
        // This is the reverse of the width rule. On Android the height is used as is; elsewhere it
        // is multiplied by density, so 200 at density 3 gives 600.
        return (int)(Height * (DeviceInfo.Platform == DevicePlatform.Android ? 1 : DeviceDisplay.MainDisplayInfo.Density));
    }

    public override int GetHashCode()
    {
        // These are the same four values that Equals compares, which keeps the hash consistent
        // with equality.
        return (Height, Title, ShowsTitle, ShowsGradient).GetHashCode();
    }

    public override bool Equals(object obj)
    {
        // Any ITopicViewModel implementation can be equal to this one, not only another
        // TopicViewModel.
        if (obj is not ITopicViewModel o)
        {
            return false;
        }

        return (Height, Title, ShowsTitle, ShowsGradient).Equals((o.Height, o.Title, o.ShowsTitle, o.ShowsGradient));
    }

    public double Height { get; }

    public string ImageUrl { get; }

    public string Title => _topic.CategoryName;

    public bool ShowsGradient => _topicSettings.IsGradientEnabled;

    public bool ShowsTitle => _topicSettings.IsGradientTextEnabled;

    public ReactiveCommand<Unit, Unit> SetCurrentCategoryCommand { get; }
}

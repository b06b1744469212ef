/*
 * Contract for one topic tile with height, title, image, gradient and title flags, plus a command
 * that sets the current category.
 */
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ITopicViewModel
    {
        double Height { get; }
        string Title { get; }
        string ImageUrl { get; }

        bool ShowsGradient { get; }
        bool ShowsTitle { get; }

        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SetCurrentCategoryCommand { get; }
    }
}

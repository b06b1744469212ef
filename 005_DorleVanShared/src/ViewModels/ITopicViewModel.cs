/*
 * One topic tile: height, title, image URL, gradient and title flags, and a command setting the
 * current category.
 */
using ReactiveUI;
using System.Reactive;

namespace DorleVan.Shared.ViewModels
{
    public interface ITopicViewModel
    {
        double Height { get; }

        string Title { get; }
        string ImageUrl { get; }

        bool ShowsGradient { get; }
        bool ShowsTitle { get; }

        ReactiveCommand<Unit, Unit> SetCurrentCategoryCommand { get; }
    }
}

/*
 * A cover list that passes every dependency unchanged to CoversViewModel and differs only in
 * scoping its three repository calls to the UserCovers tab. Each override keys on the base class's
 * CurrentCategoryNode.Data, so a current category node must exist before any of them is called.
 */
using Splat;
using System.Reactive;
using System.Reactive.Concurrency;

namespace DorleVan.Shared.ViewModels;
#nullable disable

public sealed class UserCoversViewModel : CoversViewModel, IUserCoversViewModel
{
    /// <summary>
    /// Only categorySelector is required. The others default to null and are handed to the base
    /// constructor as they are.
    /// </summary>
    public UserCoversViewModel(
        Services.Categories.ICoverCategorySelector categorySelector,
        Factories.CoverViewModelFactory coverViewModelFactory = null,
        Factories.SelectableViewModelFactory selectableViewModelFactory = null,
        Services.Selection.ISelectionModeService selectionModeService = null,
        Services.Email.IEmailService emailService = null,
        Services.Navigation.INavigationService navigationService = null,
        Services.UserInteraction.IUserInteractionService userInteractionService = null,
        Services.TORDENIA.IPMXDataService tordeniaDataService = null,
        Services.Sharing.ISharingService sharingService = null,
        Repositories.IAppSettingsRepository appSettingsRepository = null,
        Repositories.ICoversRepository coversRepository = null,
        IScheduler cellScheduler = null,
        IScheduler mainScheduler = null,
        IScheduler bindingScheduler = null)
        : base(
            categorySelector,
            coverViewModelFactory,
            selectableViewModelFactory,
            selectionModeService,
            emailService,
            navigationService,
            userInteractionService,
            tordeniaDataService,
            sharingService,
            appSettingsRepository,
            coversRepository,
            cellScheduler,
            mainScheduler,
            bindingScheduler)
    {
    }

    protected override IObservable<IList<Models.Covers.Cover>> GetCovers()
    {
        // This returns cover lists for the current category on the UserCovers tab; the fetch
        // methods below return Unit streams and carry no covers.
        return _coversRepository.GetCoversBy(CurrentCategoryNode.Data, Models.TabType.UserCovers);
    }

    protected override IObservable<Unit> FetchCoversPageOfCurrentCategory()
    {
        // This loads a page for the current category under the UserCovers tab and signals only
        // that the work finished or failed.
        return _coversRepository.FetchCoversPageBy(CurrentCategoryNode.Data, Models.TabType.UserCovers);
    }

    protected override IObservable<Unit> FetchNextCoversPage()
    {
        // This does the same as above for the following page, still scoped to the current category
        // and the UserCovers tab.
        return _coversRepository.FetchNextCoversPageBy(CurrentCategoryNode.Data, Models.TabType.UserCovers);
    }
}

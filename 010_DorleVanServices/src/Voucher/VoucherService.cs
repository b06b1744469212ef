/*
 * Builds the result shown after a voucher is redeemed. Given the voucher code and the server's
 * VoucherResponse, it stores any cover the response carries and refreshes the current user and the
 * covers of the current category. It then maps the response type to a localized title and text.
 * HandleVoucherResponseAsync drives this path and yields one VoucherDetails once both refreshes
 * have produced a value. A private subject is handed out only as a read-only observable.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.Voucher;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Covers;
using DorleVan.Models.Voucher;

namespace DorleVan.Services.Voucher
{
    public sealed class VoucherService : IVoucherService
    {
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly ICoverCategoriesRepository _categoriesRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IUsersRepository _usersRepository;
        /// <summary>
        /// Kept private so only this class can push values; outside code reaches it only through
        /// RedeemedVoucherSignals.
        /// </summary>
        private readonly ISubject<VoucherDetails> _redeemedVoucherSubject;

        public VoucherService(IPMXEndpointsService tordeniaEndpointsService, ICoversRepository coversRepository,
                              ICoverCategoriesRepository categoriesRepository, IUsersRepository usersRepository)
        {
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _categoriesRepository = categoriesRepository;
            _coversRepository = coversRepository;
            _usersRepository = usersRepository;
            _redeemedVoucherSubject = new Subject<VoucherDetails>();
        }
        
        private IObservable<VoucherDetails> HandleVoucherResponseAsync(string voucherCode,
                                                                       VoucherResponse response)
        {
            // Runs at once, before the refresh chain is built, so the cover reaches the repository
            // before the user and cover list are fetched again.
            PersistCoverIfNeeded(response.Cover);
            // Joins the user refresh with the category cover fetch. The predicate picks out
            // NotModified API errors and supplies Observables.Unit as the value to continue with.
            // FirstAsync keeps only the first value and then completes, so the caller gets a
            // single VoucherDetails.
            return _usersRepository.UpdateCurrentUser()
                                   .CombineLatestToSignal(FetchCoversOfCurrentCategory())
                                   .CatchAndLogParticularException(e => e.IsApiException(System.Net.HttpStatusCode.NotModified),
                                                                   Observables.Unit)
                                   .Select(_ =>
                                               CreateVoucherDetails(voucherCode, response))
                                   .FirstAsync();
        }

        private void PersistCoverIfNeeded(Cover cover)
        {
            if (cover != null)
            {
                // The repository receives a copy made by CreateCopy, while the response's own
                // instance is still passed on in the VoucherDetails.
                _coversRepository.PersistCovers(cover.CreateCopy());
            }
        }

        private IObservable<Unit> FetchCoversOfCurrentCategory()
        {
            // For each node the current category emits, requests the covers page for its Data on
            // the MyCovers tab and flattens those requests into one stream.
            return _categoriesRepository.GetCurrentCategoryNode().SelectMany(x =>
                                                                                 _coversRepository
                                                                                     .FetchCoversPageBy(x.Data,
                                                                                                        MainViewTab
                                                                                                            .MyCovers));
        }

        private VoucherDetails CreateVoucherDetails(string voucherCode, VoucherResponse response)
        {
            // Edition and Subscription share one title and keep the response cover. Any other type
            // gets a message formatted with the voucher code, with null text and a null cover.
            switch (response.Type)
            {
                case VoucherType.Edition:
                    return new VoucherDetails(response.Type,
                                              Translations.voucher_success_title.WithParams(Translations.button_text_voucher),
                                              Translations.voucher_success_edition_text, response.Cover);
                case VoucherType.Subscription:
                    return new VoucherDetails(response.Type,
                                              Translations.voucher_success_title.WithParams(Translations.button_text_voucher),
                                              Translations.voucher_success_subscription_text, response.Cover);
                default:
                    return new VoucherDetails(response.Type,
                                              Translations.voucher_success.WithParams(Translations.button_text_voucher,
                                                                                      voucherCode), null, null);
            }
        }
        public IObservable<VoucherDetails> RedeemedVoucherSignals =>
            _redeemedVoucherSubject.AsObservable();
    }
}

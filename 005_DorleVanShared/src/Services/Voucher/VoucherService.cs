/*
 * Redeems voucher codes at the backend and turns each response into details the user can read.
 * After a successful redemption, the returned cover, if there is one, is stored. The current user
 * and the covers of the current root category are then refreshed, and the details are built from
 * the response type. Each result is also pushed to a subject that other code can observe through
 * RedeemedVoucherSignals.
 */
using System;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Voucher;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.TORDENIA;

namespace DorleVan.Shared.Services.Voucher
{
    public sealed class VoucherService : IVoucherService
    {
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly ICoverCategoriesRepository _coverCategoriesRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IUsersRepository _usersRepository;
        /// <summary>
        /// This is a plain Subject, so observers of RedeemedVoucherSignals only receive redemptions
        /// that happen after they subscribe.
        /// </summary>
        private readonly ISubject<VoucherDetails> _redeemedVoucherSubject;

        public VoucherService(IPMXEndpointsService tordeniaEndpointsService, ICoverCategoriesRepository coverCategoriesRepository, ICoversRepository coversRepository, IUsersRepository usersRepository)
        {
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _coverCategoriesRepository = coverCategoriesRepository;
            _coversRepository = coversRepository;
            _usersRepository = usersRepository;

            _redeemedVoucherSubject = new Subject<VoucherDetails>();
        }

        /// <summary>
        /// Redeems the code at the backend; the details also go to RedeemedVoucherSignals. Errors
        /// reach the caller.
        /// </summary>
        public IObservable<VoucherDetails> RedeemVoucher(string voucherCode)
        {
            return _tordeniaEndpointsService
                .RedeemVoucher(new VoucherCode(voucherCode))
                .SelectMany(response => HandleVoucherResponseAsync(voucherCode, response))
                .Do(_redeemedVoucherSubject.OnNext);
        }

        private IObservable<VoucherDetails> HandleVoucherResponseAsync(string voucherCode, VoucherResponse response)
        {
            PersistCoverIfNeeded(response.Cover);
            // The refresh of the current user is combined with the covers fetch. An API exception
            // with status 304 Not Modified is replaced by a unit value, so an unchanged resource
            // still yields details, while other errors propagate. FirstAsync limits the result to
            // one set of details.
            return _usersRepository
                .UpdateCurrentUser()
                .CombineLatestToSignal(FetchCoversOfCurrentCategory())
                .CatchAndLogParticularException(e => e.IsApiException(HttpStatusCode.NotModified), Observables.Unit)
                .Select(_ => CreateVoucherDetails(voucherCode, response))
                .FirstAsync();
        }

        private void PersistCoverIfNeeded(Cover cover)
        {
            if (cover != null)
            {
                // A copy of the cover is persisted rather than the instance held by the response.
                _coversRepository.PersistCovers(new[] { cover.CreateCopy() });
            }
        }

        private IObservable<Unit> FetchCoversOfCurrentCategory()
        {
            // Fetches the covers for the Covers tab of the current root category node.
            return _coverCategoriesRepository
                .GetCurrentRootNode()
                .SelectMany(x => _coversRepository.FetchCoversPageBy(x.Data, TabType.Covers));
        }

        private VoucherDetails CreateVoucherDetails(string voucherCode, VoucherResponse response)
        {
            // Edition and Subscription each get a title, a text for their type and the cover. Any
            // other type gets a single message containing the voucher code and no cover.
            switch (response.Type)
            {
                case VoucherType.Edition:
                    return new VoucherDetails(
                        response.Type,
                        Translations.voucher_success_title.WithParams(Translations.button_text_voucher),
                        Translations.voucher_success_edition_text,
                        response.Cover);
                case VoucherType.Subscription:
                    return new VoucherDetails(
                        response.Type,
                        Translations.voucher_success_title.WithParams(Translations.button_text_voucher),
                        Translations.voucher_success_subscription_text,
                        response.Cover);
                default:
                    return new VoucherDetails(response.Type, Translations.voucher_success.WithParams(Translations.button_text_voucher, voucherCode));
            }
        }

        public IObservable<VoucherDetails> RedeemedVoucherSignals => _redeemedVoucherSubject.AsObservable();
    }
}

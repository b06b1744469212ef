/*
 * Wraps each purchase's data and the constructor's restore flag in a receipt, then reports success
 * without inspecting that receipt.
 */
using System.Threading.Tasks;

using DorleVan.Shared.Models.Billing;

namespace DorleVan.Services.Billing
{
	public sealed class VerifyPurchaseAlways
	{
		private readonly bool _isRestore;

		public VerifyPurchaseAlways(bool isRestore = false) { _isRestore = isRestore; }

		public Task<bool> VerifyPurchase(
			string signedData,
			string signature,
			string productId = null,
			string transactionId = null)
		{
			Receipt = new PurchaseReceipt(signedData, signature, productId, transactionId, _isRestore);

			return Task.FromResult(true);
		}

		/// <summary>
		/// Null until the first VerifyPurchase call; each later call replaces it with that call's
		/// receipt.
		/// </summary>
		public PurchaseReceipt Receipt { get; private set; }
	}
}

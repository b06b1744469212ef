/*
 * Packs purchase data and the restore flag fixed at construction into a receipt, then passes it to
 * a caller-supplied delegate whose task becomes the verification result.
 */
using System;
using System.Threading.Tasks;

using DorleVan.Shared.Models.Billing;

namespace DorleVan.Services.Billing
{
	public class VerifyPurchaseFunc
	{
		private readonly Func<PurchaseReceipt, Task<bool>> _verifyFunc;
		private readonly bool _isRestore;

		public VerifyPurchaseFunc(bool isRestore, Func<PurchaseReceipt, Task<bool>> verifyFunc)
		{
			_isRestore = isRestore;
			_verifyFunc = verifyFunc;
		}

		/// <summary>
		/// Builds a new receipt for every call and keeps none.
		/// </summary>
		public Task<bool> VerifyPurchase(
			string signedData,
			string signature,
			string productId = null,
			string transactionId = null)
		=> _verifyFunc(new PurchaseReceipt(signedData, signature, productId, transactionId, _isRestore));
	}
}

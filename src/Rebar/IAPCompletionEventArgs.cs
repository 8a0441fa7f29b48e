/*
 * Carries the outcome of a purchase attempt. The first constructor describes a failure through
 * canceled, error and nonFinal. The other two describe a success that carries an IAPPurchase.
 * Properties belonging to the other outcome keep their defaults: Purchase stays null on failure,
 * and Error stays null with Canceled false on success.
 */
using System;

namespace Rebar
{
	public class IAPCompletionEventArgs : EventArgs
	{
		public IAPCompletionEventArgs (bool canceled, string error, bool nonFinal = false)
		{
			Success = false;
			Canceled = canceled;
			Error = error;
			NonFinal = nonFinal;
		}

		public IAPCompletionEventArgs(IAPPurchase purchase) {
			Success = true;
			Purchase = purchase;
		}

		/// <summary>
		/// Builds the purchase from raw strings, so its Google JSON and signature stay null.
		/// </summary>
		public IAPCompletionEventArgs (string productID, string purchaseID, string receipt, string payload) : this(new IAPPurchase(productID, purchaseID, receipt, payload))
		{}

		public bool Success { get; private set; }
		public bool Canceled { get; private set; }
		public bool NonFinal { get; private set; }
		public string Error { get; private set; }

		public IAPPurchase Purchase { get; private set; }

		public override string ToString ()
		{
			return string.Format ("[IAPCompletionEventArgs: Success={0}, Canceled={1}, NonFinal={2}, Error={3}, Purchase={4}]", Success, Canceled, NonFinal, Error, Purchase);
		}


	}
}

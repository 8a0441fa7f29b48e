/*
 * Carries the result of a product-list request. The error constructor leaves Products null, and
 * the list constructor leaves Error null, so Success tells which one is set.
 */
using System;
using System.Collections.Generic;

namespace Rebar
{
	public class IAPProductListReceivedEventArgs : EventArgs
	{
		public IAPProductListReceivedEventArgs (string error)
		{
			Success = false;
			Error = error;
		}

		public IAPProductListReceivedEventArgs (List<IAPProduct> products)
		{
			Success = true;
			Products = products;
		}

		public bool Success { get; private set; }
		public List<IAPProduct> Products { get; private set; }
		public string Error { get; private set; }
	}
}

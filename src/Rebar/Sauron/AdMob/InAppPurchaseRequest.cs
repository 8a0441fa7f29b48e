/*
 * Wraps a Java in-app purchase request object, reading its product ID and reporting the outcome
 * back through JNI calls.
 */
using UnityEngine;

namespace Rebar.Sauron.AdMob
{
	public class InAppPurchaseRequest
	{
		public enum Resolution
		{
			Failure,
			Success,
			Canceled,
			InvalidProduct
		}

		private AndroidJavaObject NativeRequest;

		public InAppPurchaseRequest (AndroidJavaObject nativeIAP)
		{
			NativeRequest = nativeIAP;
		}

		public string ProductId {
			get {
				return NativeRequest.Call<string> ("getProductId");
			}
		}

		public void RecordResolution (Resolution resolution)
		{
			// The enum's ordinal, Failure 0 through InvalidProduct 3, is what is sent to the Java
			// side.
			NativeRequest.Call ("recordPlayBillingResolution", new object[] { (int)resolution });
		}
	}
}

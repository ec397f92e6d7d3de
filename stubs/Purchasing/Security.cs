// Stand-in for Unity IAP's UnityEngine.Purchasing.Security receipt validation, and for the generated
// GooglePlayTangle/AppleTangle key classes (no key here): only receipts StandInStore issued pass.
using System;

namespace UnityEngine.Purchasing.Security
{
	public enum GooglePurchaseState { Purchased, Cancelled }

	public interface IPurchaseReceipt
	{
		string transactionID { get; }
		string productID { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		internal GooglePlayReceipt(string productID, string packageName, string purchaseToken, GooglePurchaseState purchaseState)
		{
			this.productID = productID;
			this.packageName = packageName;
			this.purchaseToken = purchaseToken;
			this.purchaseState = purchaseState;
		}

		public string productID { get; private set; }
		internal string packageName { get; private set; }
		public string purchaseToken { get; private set; }
		public string transactionID { get { return purchaseToken; } }
		public GooglePurchaseState purchaseState { get; private set; }
	}

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public class CrossPlatformValidator
	{
		private readonly string _googleBundleId;

		/// <summary>
		/// The key and certificate are ignored in this stub, whereas Unity IAP checks receipt
		/// signatures with them.
		/// </summary>
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string googleBundleId)
		{
			_googleBundleId = googleBundleId;
		}

		/// <summary>Accepts only a receipt StandInStore issued for this app; throws otherwise.</summary>
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			GooglePlayReceipt receipt = StandInStore.FindIssued(unityIAPReceipt);
			if (receipt == null)
			{
				throw new IAPSecurityException("Receipt was not issued by the store");
			}
			if (receipt.packageName != _googleBundleId)
			{
				throw new IAPSecurityException("Receipt belongs to another application: " + receipt.packageName);
			}
			return new IPurchaseReceipt[] { receipt };
		}
	}

	public class GooglePlayTangle
	{
		public static byte[] Data()
		{
			// Empty here; the generated class returns the app's store key data.
			return new byte[0];
		}
	}

	public class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}

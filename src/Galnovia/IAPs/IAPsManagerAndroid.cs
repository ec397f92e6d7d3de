/*
 * Adapts the manager to Google Play. A private constructor plus GetInstance keep a single instance
 * in the base class's static field, and the overrides read data out of Unity's Google Play receipt
 * JSON. RestoreProducts only reports failure. GetSubscriptionExpirationDate checks receipts
 * validated in this session first, then stored product receipts, validating each again.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System;
using Galnovia.Helpers;

namespace Galnovia.IAPs
{
	/// <summary>
	/// Concrete derived class implements store specific validation methods.
	/// </summary>
	public class IAPsManagerAndroid:IAPsManager
	{
		#region unitySubscriptionReceiptStructure
		//unity subscription receipt structure
		[Serializable]
		private class GoogleJsonReceipt {
			/// <summary>
			/// JsonUtility matches field names to JSON keys exactly. Payload holds a second JSON
			/// string, which GoogleJsonPayload parses.
			/// </summary>
			public string Payload = string.Empty;
			public string TransactionID = string.Empty;
			public string Store = string.Empty;
		}
		[Serializable]
		private class GoogleJsonPayload {
			public string signature = string.Empty;
			public string json = string.Empty;
		}
		#endregion

		#region accessors
		private IAPsManagerAndroid()
		{
		}

		/// <summary>
		/// Returns whatever manager is already in the shared instance field, so if another subclass
		/// created it first, that one is returned.
		/// </summary>
		public static IAPsManager GetInstance()
		{
			if( IAPsManager.instance == null )
			{
				IAPsManager.instance = new IAPsManagerAndroid();
			}
			return IAPsManager.instance;
		}
		#endregion

		#region public methods
		//---------------------------------
		// PUBLIC
		//---------------------------------
		public override void RestoreProducts()
		{
			// Fails at once, and the message tells callers that products come back on the next
			// initialization.
			DDebug.LogError( "Products shouldn't be restored on Android platform", DEBUG_LOG_TAG );
			if( restoreFailedEvent != null )
			{
				restoreFailedEvent( "All products will be restored during next initialization" );
			}
		}
		/// <summary>
		/// For an uncancelled receipt of the ID it returns UtcNow plus one day rather than a date
		/// read from the receipt. It returns default DateTime (year 1) when the manager is not
		/// initialized or the subscription is not found or is cancelled.
		/// </summary>
		public override DateTime GetSubscriptionExpirationDate( string subscriptionID )
		{
			if( !_initialized )
			{
				DDebug.LogError( "Requesting subscription expiration date while IAPsManager is not initialized yet.", DEBUG_LOG_TAG );
				return new DateTime();
			}

			//chech just purchased receipts first
			//since they are not updated yet in the model
			GooglePlayReceipt justPurchasedSubscription = null;
			// Session receipts are checked first, and an uncancelled one for this ID is enough.
			foreach( GooglePlayReceipt gReceipt in _justPurchasedReceipts )
			{
				if( gReceipt != null && 
					gReceipt.productID == subscriptionID && 
					gReceipt.purchaseState != GooglePurchaseState.Cancelled )
				{
					justPurchasedSubscription = gReceipt;
				}
			}
			if( justPurchasedSubscription != null )
			{
				return DateTime.UtcNow.AddDays( 1 );
			}


			//get expiration date from stored receipt
			foreach( Product product in _storeController.products.all )
			{
				if( product.definition.id == subscriptionID && product.hasReceipt )
				{
					// A receipt that fails validation or has no Google Play entry for the product
					// is skipped, and the search goes on.
					GooglePlayReceipt gReceipt = GetValidatedSubscriptionReceipt( product );
					if( gReceipt == null )
					{
						continue;
					}

					if( gReceipt.purchaseState != GooglePurchaseState.Cancelled )
					{
						return DateTime.UtcNow.AddDays( 1 );
					}
					else
					{
						DDebug.LogError( "Subscription cancelled: " + subscriptionID, DEBUG_LOG_TAG );
					}
				}
			}

			DDebug.LogError( "Requested subscription was not found or cancelled: " + subscriptionID, DEBUG_LOG_TAG);
			return new DateTime();
		}

		private GooglePlayReceipt GetValidatedSubscriptionReceipt( Product product )
		{
			try
			{
				var crossPlatformValidator = new CrossPlatformValidator( GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier );
				foreach( IPurchaseReceipt r in crossPlatformValidator.Validate( product.receipt ) )
				{
					GooglePlayReceipt gReceipt = r as GooglePlayReceipt;
					if( gReceipt != null && gReceipt.productID == product.definition.id )
					{
						return gReceipt;
					}
				}
			}
			catch( IAPSecurityException )
			{
				DDebug.LogError( "CrossPlatformValidator: stored subscription receipt validation failed", DEBUG_LOG_TAG );
			}
			return null;
		}

		/// <summary>
		/// Parses in two steps: the outer receipt JSON yields Payload, which is itself JSON holding
		/// signature and json.
		/// </summary>
		protected override string GetReceiptSignature( string json )
		{
			string result = string.Empty;

			GoogleJsonReceipt receiptIAPStructure = JsonUtility.FromJson<GoogleJsonReceipt>( json );
			GoogleJsonPayload signatureStructure = JsonUtility.FromJson<GoogleJsonPayload>( receiptIAPStructure.Payload );
			result = signatureStructure.signature;

			return result;
		}

		/// <summary>
		/// Uses the same two-step parse as GetReceiptSignature but returns the inner json field.
		/// </summary>
		protected override string GetPureReceipt( string json )
		{
			string result = string.Empty;

			GoogleJsonReceipt receiptIAPStructure = JsonUtility.FromJson<GoogleJsonReceipt>( json );
			GoogleJsonPayload receiptStructure = JsonUtility.FromJson<GoogleJsonPayload>( receiptIAPStructure.Payload );
			result = receiptStructure.json;

			return result;
		}

		/// <summary>
		/// Uses the Google Play purchase token as the order ID.
		/// </summary>
		protected override string GetOrderID( IPurchaseReceipt receipt )
		{
			return ( receipt as GooglePlayReceipt ).purchaseToken;
		}
		#endregion
	}
}

/*
 * Wraps Unity IAP behind a manager that reports every outcome through callbacks. Initialize
 * registers consumable, non-consumable and subscription products with a ConfigurationBuilder and
 * starts UnityPurchasing, which answers later through OnInitialized or OnInitializeFailed.
 * PurchaseProduct records a ProductVO in _productsPendingPurchase and starts a store purchase. The
 * store reports back through ProcessPurchase, which validates the receipt, or through
 * OnPurchaseFailed; both remove the pending entry, and that entry tells a fresh purchase from a
 * restored one. Results reach callers only through the public Action fields, so handlers must be
 * assigned before the calls that raise them. Subclasses supply store-specific receipt parsing,
 * subscription dates and the shared static instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Galnovia.Helpers;
using Galnovia.Interfaces;

/// <summary>
/// Carries the context of one transaction to the purchase and restore callbacks; fields that are
/// not known at that point are left empty, or BuildIAPTransactionData sets them to "undefined".
/// </summary>
public struct IAPTransactionData
{
	public string transactionSource;
	public string transactionReason;
	public string transactionID;
	public string orderID;
	public string receipt;
	public string receiptSignature;


	/// <summary>
	/// Every parameter defaults to an empty string, so the early-failure paths of PurchaseProduct,
	/// which pass only source and reason, get all other fields empty. orderID is the last
	/// parameter, after receipt and receiptSignature, which differs from the field order.
	/// </summary>
	public IAPTransactionData( 
		string transactionSource = "",
		string transactionReason = "",
		string transactionID = "",
		string receipt = "",
		string receiptSignature = "",
		string orderID = ""
	)
	{
		this.transactionSource = transactionSource;
		this.transactionReason = transactionReason;
		this.receiptSignature = receiptSignature;
		this.receipt = receipt;
		this.transactionID = transactionID;
		this.orderID = orderID;
	}
}

namespace Galnovia.IAPs
{
	/// <summary>
	/// Implements IStoreListener so Unity IAP calls back into it. Subclasses provide GetInstance,
	/// the subscription expiration logic and the extraction of receipt fields.
	/// </summary>
	public abstract class IAPsManager:IStoreListener
	{
		/// <summary>
		/// User-facing messages passed as the string argument of the fail callbacks;
		/// OnInitializeFailed and OnPurchaseFailed map the store's failure reasons onto them.
		/// </summary>
		public struct Error
		{
			public const string APP_NOT_KNOWN = "Unknown application.";
			public const string NO_PRODUCTS_AVAILABLE = "No products available.";
			public const string CANT_MAKE_PAYMENTS = "You need to enable payments in your device settings.";

			public const string INTERNET_NOT_REACHABLE =			"No internet connection";
			public const string IAPS_UNINITIALIZED =				"Can't purchase any products. IAPs not initialized.";
			public const string ANOTERR_PURCHASE_PENDING =			"Another purchse pending.";
			public const string PAYMENT_DECLINED =					"Payment declined.";
			public const string PRODUCT_NOT_AVAILABLE =				"Product not available for purchase.";
			public const string PURCHASING_UNAVAILABLE =			"Purchasing not available, check your security settings";
			public const string PURCHASE_CANCELED =					"Purchase has been canceled by the user.";
			public const string IAP_VERIFICATION_ERROR =			"Iap verification failed.";
			public const string IAP_SERVER_VERIFICATION_ERROR =		"Iap server verification failed. ";
			public const string UNKNOWN_PURCHASE_ERROR =			"Purchase failed due to unknown reason";
			public const string NOT_DEFINED =						"Purchase failed. Reason unknown.";
		}
		/// <summary>
		/// Tag passed with most DDebug log calls in this manager and its subclasses.
		/// </summary>
		public const string DEBUG_LOG_TAG = "IAP";

		//CALLBACKS
		public Action initializeSuccessEvent;
		/// <summary>
		/// Each callback is raised only after a null check, so an unassigned one is skipped.
		/// purchaseFailedEvent takes the message first, then the product ID, then the transaction
		/// data.
		/// </summary>
		public Action<string> initializeFailEvent;
		public Action<List<StoreItemVO>> availableProductsReceivedEvent;
		public Action<string> availableProductsFailedEvent;
		public Action<string, IAPTransactionData> purchaseSuccessEvent;
		public Action<string, string, IAPTransactionData> purchaseFailedEvent;
		public Action restoreSuccessEvent;
		public Action<string> restoreFailedEvent;
		/// <summary>
		/// Raised from ResolvePurchaseResults when a validated purchase arrives with no matching
		/// pending ProductVO, which means the store delivered it without a PurchaseProduct call in
		/// this session.
		/// </summary>
		public Action<string, IAPTransactionData> productRestoredEvent;


		//PROTECTED VARIABLES
		protected List<ProductVO> _productsIDs;
		protected List<ProductVO> _subscriptionIDs;
		protected ICoroutable _coroutinesHost;
		protected List<StoreItemVO> _availableProducts;
		/// <summary>
		/// Purchases started by PurchaseProduct that the store has not yet answered. Whether an
		/// entry exists decides purchase versus restore in ResolvePurchaseResults.
		/// </summary>
		protected List<ProductVO> _productsPendingPurchase;
		/// <summary>
		/// Receipts validated by ProcessPurchase in this session, kept so subclasses can consult
		/// purchases made since initialization.
		/// </summary>
		protected List<IPurchaseReceipt> _justPurchasedReceipts;
		/// <summary>
		/// This class never sets this flag and _initialized to true at the same time. Initialize,
		/// OnInitialized and FailInitialization update them together, so later calls can tell idle,
		/// pending and ready apart.
		/// </summary>
		protected bool _initializationInProgress;
		protected bool _initialized;
		/// <summary>
		/// Allows one store purchase at a time. It is set before InitiatePurchase and cleared in
		/// OnPurchaseFailed or ResolvePurchaseResults.
		/// </summary>
		protected bool _purchaseInProgress;

		//IN PROGRESS FLAGS
		protected bool _availableProductsQueryInProgress;


		//IAP RELATED
		protected static IAPsManager instance;
		/// <summary>
		/// Assigned only in OnInitialized. PurchaseProduct reaches it only after the _initialized
		/// check, so it is not used while still null.
		/// </summary>
		protected IStoreController _storeController;
		protected IExtensionProvider _storeExtensionProvider;
		/// <summary>
		/// Built anew by each Initialize call that gets past the early checks.
		/// </summary>
		protected ConfigurationBuilder _configurationBuilder;



		//--------------------------------------------------------------
		//  GET
		//--------------------------------------------------------------

		public bool IsInitialized { get { return _initialized; } }


		//--------------------------------------------------------------
		// ABSTRACT METHODS
		//--------------------------------------------------------------

		public abstract DateTime GetSubscriptionExpirationDate( string subscriptionID );


		//--------------------------------------------------------------
		// PUBLIC METHODS
		//--------------------------------------------------------------

		public virtual bool Initialize( ICoroutable coroutinesHost, List<ProductVO> productsIDs = null, List<ProductVO> subscriptionIDs = null )
		{
			// A second call while the store is still initializing reports success without starting
			// again; the outcome still arrives through the callbacks of the first run.
			if( _initializationInProgress )
			{
				return true;
			}
			if( _initialized )
			{
				DDebug.LogError( "Attapmt to initialize IAPs that have already been initialized", DEBUG_LOG_TAG );
				return true;
			}
			// Going offline makes the start fail synchronously. initializeFailEvent fires before
			// this returns false, and any queued available-products request is failed as well.
			if( Application.internetReachability == NetworkReachability.NotReachable )
			{
				FailInitialization( Error.INTERNET_NOT_REACHABLE );
				return false;
			}

			// The lists are stored as the caller's own references, so IsProductIDValid later
			// checks whatever those lists contain at that time.
			_coroutinesHost = coroutinesHost;
			_productsIDs = productsIDs;
			_subscriptionIDs = subscriptionIDs;
			_initializationInProgress = true;

			// Pending purchases and session receipts are reset each time an initialization
			// actually starts.
			_productsPendingPurchase = new List<ProductVO>();
			_justPurchasedReceipts = new List<IPurchaseReceipt>();

			_configurationBuilder = ConfigurationBuilder.Instance( StandardPurchasingModule.Instance() );

			//add products
			ProductVO product;
			// Null lists are allowed and register nothing for that kind. For regular products the
			// consumable flag picks Consumable or NonConsumable.
			if( _productsIDs != null )
			{
				for( int i = 0; i < productsIDs.Count; i++ )
				{
					product = productsIDs[i];
					_configurationBuilder.AddProduct( product.itemID, product.consumable ? ProductType.Consumable : ProductType.NonConsumable );
				}
			}

			//add subscriptions
			if( _subscriptionIDs != null )
			{
				for( int i = 0; i < _subscriptionIDs.Count; i++ )
				{
					product = _subscriptionIDs[i];
					// Every subscription entry is registered as Subscription, whatever its
					// consumable flag says.
					_configurationBuilder.AddProduct( product.itemID, ProductType.Subscription );
				}
			}

			//initialize
			UnityPurchasing.Initialize( this, _configurationBuilder );

			// True only means initialization was started or was already running or done. The real
			// result comes through initializeSuccessEvent or initializeFailEvent.
			return true;
		}


		/// <summary>
		/// Checks run in a fixed order: connectivity, then initialization, then an already running
		/// purchase. Each failure is reported through purchaseFailedEvent with only source and
		/// reason filled, and the method returns false.
		/// </summary>
		public virtual bool PurchaseProduct( 
			string productID,
			bool consume = true,
			string transactionSource = "",
			string transactionReason = ""
		)
		{
			//check connection
			if( Application.internetReachability == NetworkReachability.NotReachable )
			{
				if( purchaseFailedEvent != null )
				{
					purchaseFailedEvent( Error.INTERNET_NOT_REACHABLE, productID, new IAPTransactionData( transactionSource, transactionReason ) );
				}
				return false;
			}

			//check state
			if( !_initialized )
			{
				DDebug.LogError( "Attempt to purchase: " + productID + " while IAPs not yet initialized", DEBUG_LOG_TAG );
				if( purchaseFailedEvent != null )
				{
					purchaseFailedEvent( Error.IAPS_UNINITIALIZED, productID, new IAPTransactionData( transactionSource, transactionReason ) );
				}

				return false;
			}
			if( _purchaseInProgress )
			{
				DDebug.LogWarning( "Attempt to purchase: " + productID+ " when another purchase is in progress", DEBUG_LOG_TAG );
				if( purchaseFailedEvent != null )
				{
					purchaseFailedEvent( Error.ANOTERR_PURCHASE_PENDING, productID, new IAPTransactionData( transactionSource, transactionReason ) );
				}

				return false;
			}

			//check product
			Product aProduct = _storeController.products.WithID( productID );
			// The ProductVO carries consume, source and reason, so ResolvePurchaseResults and
			// OnPurchaseFailed can recover them by product ID.
			ProductVO productVO = new ProductVO( productID, consume, transactionSource, transactionReason );
			// A product the store controller does not know, where WithID returns null, is treated
			// the same as one that is not available to purchase.
			if( aProduct != null && aProduct.availableToPurchase)
			{
				// The pending entry is added before InitiatePurchase so it is in place when the
				// store's callback uses it to classify the result as a purchase rather than a
				// restore.
				_productsPendingPurchase.Add( productVO );

				_purchaseInProgress = true;
				_storeController.InitiatePurchase( productID );

				return true;
			}
			else
			{
				DDebug.LogError( "Failed to purchase: \""+ productID + "\". Product is not available.", DEBUG_LOG_TAG );
				if( purchaseFailedEvent != null )
				{
					// aProduct may be null here. In that case transactionID, receipt and signature
					// stay empty and orderID becomes "undefined".
					purchaseFailedEvent( Error.PRODUCT_NOT_AVAILABLE, productID, BuildIAPTransactionData( aProduct, productVO ) );
				}

				return false;
			}
		}


		/// <summary>
		/// Delivers the product list through availableProductsReceivedEvent rather than returning
		/// it. Example: a call made while initialization runs sets
		/// _availableProductsQueryInProgress and returns true; later OnInitialized raises the
		/// received event once, or FailInitialization raises availableProductsFailedEvent.
		/// </summary>
		public virtual bool GetAvailableProducts()
		{
			if( !_initialized && !_initializationInProgress )
			{
				// Before any initialization has started, being offline gets its own message,
				// separate from the plain not-initialized case; both return false.
				if( Application.internetReachability == NetworkReachability.NotReachable )
				{
					if( availableProductsFailedEvent != null )
					{
						availableProductsFailedEvent( Error.INTERNET_NOT_REACHABLE );
					}
					return false;
				}

				DDebug.LogError( "Attempt to get available products before initializing IAPs", DEBUG_LOG_TAG );
				if( availableProductsFailedEvent != null )
				{
					availableProductsFailedEvent( "No products available yet. IAPs not initialized." );
				}
				return false;
			}

			// A query that is already queued is not queued twice, so the result event fires only
			// once for it.
			if( _availableProductsQueryInProgress )
			{
				return true;
			}

			if( _initializationInProgress )
			{
				_availableProductsQueryInProgress = true;
				return true;
			}
			
			// After initialization the cached list is delivered synchronously, before this method
			// returns.
			if( _availableProducts != null )
			{
				if( availableProductsReceivedEvent != null )
				{
					availableProductsReceivedEvent( _availableProducts );
				}
				return true;
			}

			DDebug.LogError( "Something went wrong - initialization complete but no available products", DEBUG_LOG_TAG );

			if( availableProductsFailedEvent != null )
			{
				availableProductsFailedEvent( "No products available" );
			}

			return false;
		}


		/// <summary>
		/// Does nothing in this class; subclasses define what restoring does.
		/// </summary>
		public virtual void RestoreProducts()
		{
		}


		/// <summary>
		/// Callbacks reset by NeutralizeEvents reach no outside handler afterwards. Clearing the
		/// shared instance lets a subclass GetInstance create a new manager.
		/// </summary>
		public virtual void Destroy()
		{
			NeutralizeEvents();
			instance = null;
		}


		//--------------------------------------------------------------
		// IStore LISTENER IMPLEMENTATION
		//--------------------------------------------------------------

		public virtual void OnInitialized( IStoreController controller, IExtensionProvider extensions )
		{
			// Flags are updated before any event fires, so a handler can call PurchaseProduct or
			// GetAvailableProducts and find the manager ready.
			_initialized = true;
			_initializationInProgress = false;
			_storeController = controller;
			_storeExtensionProvider = extensions;
			_availableProducts = new List<StoreItemVO>();

			StoreItemVO item;
			// Only products the store reports as available to purchase are listed. price and
			// formattedPrice both get the localized price string, and itemID is the store-specific
			// ID, not the definition ID.
			foreach( Product product in controller.products.all )
			{
				DDebug.LogError( "----- product: " + product.definition.id + "\n" + product.hasReceipt + "\n" + product.receipt, string.Empty );
				if( !product.availableToPurchase )
				{
					continue;
				}

				item = new StoreItemVO();
				item.price = product.metadata.localizedPriceString;
				item.formattedPrice = product.metadata.localizedPriceString;
				item.currencyCode = product.metadata.isoCurrencyCode;
				item.itemID = product.definition.storeSpecificId;
				_availableProducts.Add( item );
			}

			//Post process events
			if( initializeSuccessEvent != null )
			{
				// Raised before a queued products request is answered, so handlers see
				// initialization finish first.
				initializeSuccessEvent();
			}

			if( _availableProductsQueryInProgress )
			{
				_availableProductsQueryInProgress = false;

				if( availableProductsReceivedEvent != null )
				{
					availableProductsReceivedEvent( _availableProducts );
				}
			}
		}


		/// <summary>
		/// Maps the store's reason to a message. PurchasingUnavailable is reported with the
		/// CANT_MAKE_PAYMENTS text, and reasons not listed get a plain fallback.
		/// </summary>
		public virtual void OnInitializeFailed( InitializationFailureReason error )
		{
			string failMessage = string.Empty;
			switch( error )
			{
				case InitializationFailureReason.AppNotKnown:
					failMessage = Error.APP_NOT_KNOWN;
				break;
				case InitializationFailureReason.NoProductsAvailable:
					failMessage = Error.NO_PRODUCTS_AVAILABLE;
				break;
				case InitializationFailureReason.PurchasingUnavailable:
					failMessage = Error.CANT_MAKE_PAYMENTS;
				break;
				default:
					failMessage = "Reason unknown";
				break;
			}

			FailInitialization( failMessage );
		}


		/// <summary>
		/// Shared by the offline check in Initialize and by OnInitializeFailed. It clears both
		/// state flags so Initialize can run again, then fails any queued products request with the
		/// same message.
		/// </summary>
		private void FailInitialization( string failMessage )
		{
			DDebug.Log( "IAPs failed\n" + failMessage, DEBUG_LOG_TAG  );
			_initializationInProgress = false;
			_initialized = false;

			if( initializeFailEvent != null )
			{
				initializeFailEvent( failMessage );
			}

			if( _availableProductsQueryInProgress )
			{
				_availableProductsQueryInProgress = false;

				if( availableProductsFailedEvent != null )
				{
					availableProductsFailedEvent( failMessage );
				}
			}
		}


		/// <summary>
		/// Called by the store for each purchase it delivers, including ones not started by
		/// PurchaseProduct. It validates the receipt locally and hands the verdict to
		/// ResolvePurchaseResults.
		/// </summary>
		public virtual PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs args )
		{
			DDebug.LogError( "==================== ProcessPurchase", DEBUG_LOG_TAG );

			Product purchasedProduct = args.purchasedProduct;
			bool localValidationSuccess = true;

			// The validator checks receipt signatures against the tangle data and the app
			// identifier, and throws IAPSecurityException when validation fails.
			var crossPlatformValidator = new CrossPlatformValidator( GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier );
			IPurchaseReceipt currentTransactionReceipt = null;

			try
			{
				// One receipt can hold several purchases. Only the entry whose transactionID
				// matches the delivered product is kept; if several match, the last one wins.
				IPurchaseReceipt[] receipts = crossPlatformValidator.Validate( purchasedProduct.receipt );

				bool currentReceiptFound = false;
				foreach( IPurchaseReceipt p in receipts )
				{
					if( p.transactionID == purchasedProduct.transactionID )
					{
						if( currentReceiptFound )
						{
							DDebug.LogError( "Found multiple receipts of same transaction ID", DEBUG_LOG_TAG );
						}

						currentTransactionReceipt = p;
						currentReceiptFound = true;
					}
				}

				if( currentTransactionReceipt != null )
				{
					_justPurchasedReceipts.Add( currentTransactionReceipt );
				}
				else
				{
					DDebug.LogError( "NO RECEIPT FOR CURRENT TRANSACTION FOUND!!! Failing silently", DEBUG_LOG_TAG );
					// Pending leaves the purchase unfinished with the store, so Unity IAP can
					// deliver it again. _purchaseInProgress and the pending entry are left as they
					// are, and no callback fires now.
					return PurchaseProcessingResult.Pending;
				}
			}
			catch( IAPSecurityException )
			{
				DDebug.LogError( "CrossPlatformValidator: IAP validation failed", DEBUG_LOG_TAG );
				// A failed signature check does not stop processing; the purchase is still
				// resolved as failed and completed.
				localValidationSuccess = false;
			}

			// Validation also fails when the product ID is not among the configured products or
			// subscriptions, even if the receipt itself was valid.
			if( !IsProductIDValid( purchasedProduct.definition.id ) )
			{
				DDebug.LogError( "IsProductIDValid == false", DEBUG_LOG_TAG );
				localValidationSuccess = false;
			}

			return ResolvePurchaseResults( localValidationSuccess, purchasedProduct, currentTransactionReceipt );
		}


		/// <summary>
		/// Clears the in-progress flag and the pending entry before raising purchaseFailedEvent, so
		/// a handler can start a new purchase. If no pending entry matches, source and reason come
		/// out as "undefined".
		/// </summary>
		public virtual void OnPurchaseFailed( Product product, PurchaseFailureReason failureReason )
		{
			string failMessage = string.Empty;
			switch( failureReason )
			{
				case PurchaseFailureReason.ExistingPurchasePending:
					failMessage = Error.ANOTERR_PURCHASE_PENDING;
				break;
				case PurchaseFailureReason.PaymentDeclined:
					failMessage = Error.PAYMENT_DECLINED;
				break;
				case PurchaseFailureReason.ProductUnavailable:
					failMessage = Error.PRODUCT_NOT_AVAILABLE;
				break;
				case PurchaseFailureReason.PurchasingUnavailable:
					failMessage = Error.PURCHASING_UNAVAILABLE;
				break;
				case PurchaseFailureReason.SignatureInvalid:
					failMessage = Error.IAP_VERIFICATION_ERROR;
				break;
				case PurchaseFailureReason.UserCancelled:
					failMessage = Error.PURCHASE_CANCELED;
				break;
				case PurchaseFailureReason.Unknown:
					failMessage = Error.UNKNOWN_PURCHASE_ERROR;
				break;
				default:
					failMessage = Error.NOT_DEFINED;
				break;
			}

			DDebug.LogWarning( "Purchase fail with message: " + failMessage, DEBUG_LOG_TAG );

			_purchaseInProgress = false;

			ProductVO productVO = RemoveProductPendingPurchase( product.definition.id );

			if( purchaseFailedEvent != null )
			{
				purchaseFailedEvent( failMessage, product.definition.id, BuildIAPTransactionData( product, productVO ) );
			}
		}


		//--------------------------------------------------------------
		// PROTECTED METHODS
		//--------------------------------------------------------------

		protected virtual PurchaseProcessingResult ResolvePurchaseResults( bool localValidationSuccess, Product purchasedProduct, IPurchaseReceipt receipt )
		{
			// The pending entry decides the branch: a match means a purchase started by
			// PurchaseProduct, and no match means a restore. Example: validation fails for a
			// product with no pending entry, so restoreFailedEvent fires with
			// IAP_VERIFICATION_ERROR.
			_purchaseInProgress = false;
			ProductVO productVO = RemoveProductPendingPurchase( purchasedProduct.definition.id );
			bool isRestore = productVO == null;
			IAPTransactionData transactionData = BuildIAPTransactionData( purchasedProduct, productVO, receipt );
			if( localValidationSuccess )
			{
				if( isRestore )
				{
					if( productRestoredEvent != null )
					{
						productRestoredEvent( purchasedProduct.definition.id, transactionData );
					}
				}
				else
				{
					if( purchaseSuccessEvent != null )
					{
						purchaseSuccessEvent( purchasedProduct.definition.id, transactionData );
					}
				}
			}
			else
			{
				if( isRestore )
				{
					if( restoreFailedEvent != null )
					{
						restoreFailedEvent( Error.IAP_VERIFICATION_ERROR );
					}
				}
				else
				{
					if( purchaseFailedEvent != null )
					{
						purchaseFailedEvent( Error.IAP_VERIFICATION_ERROR, purchasedProduct.definition.id, transactionData );
					}
				}
			}

			// Complete is returned whether or not validation passed, so the store treats the
			// transaction as finished either way.
			return PurchaseProcessingResult.Complete;
		}


		/// <summary>
		/// Runs call after delay seconds on the coroutine host given to Initialize, so Initialize
		/// must have set the host first. The returned Coroutine can be passed to KillDelayedCall.
		/// </summary>
		protected Coroutine DelayedCall( float delay, Action call )
		{
			return _coroutinesHost.StartCoroutine( DelayingCoroutine( delay, call ) );
		}
		protected Coroutine DelayedCall<T>( float delay, Action<T> call, T param )
		{
			return _coroutinesHost.StartCoroutine( DelayingCoroutine( delay, call, param ) );
		}
		protected Coroutine DelayedCall<T1, T2>( float delay, Action<T1, T2> call, T1 param1, T2 param2 )
		{
			return _coroutinesHost.StartCoroutine( DelayingCoroutine( delay, call, param1, param2 ) );
		}


		private IEnumerator DelayingCoroutine( float delay, Action callback )
		{
			// WaitForSeconds counts scaled game time, so the delay stretches or stops with
			// Time.timeScale.
			yield return new WaitForSeconds( delay );
			callback();
		}
		private IEnumerator DelayingCoroutine<T>( float delay, Action<T> callback, T param )
		{
			yield return new WaitForSeconds( delay );
			callback( param );
		}
		private IEnumerator DelayingCoroutine<T1, T2>( float delay, Action<T1, T2> callback, T1 param1, T2 param2 )
		{
			yield return new WaitForSeconds( delay );
			callback( param1, param2 );
		}


		protected void KillDelayedCall( Coroutine routine )
		{
			_coroutinesHost.StopCoroutine( routine );
		}


		private void NeutralizeEvents()
		{
			initializeSuccessEvent		= () => {};
			initializeFailEvent			= ( string a ) => {};
			availableProductsReceivedEvent	= ( List<StoreItemVO> a ) => {};
			availableProductsFailedEvent	= ( string a ) => {};
			restoreSuccessEvent			= () => {};
			restoreFailedEvent				= ( string a ) => {};
			purchaseSuccessEvent			= ( string a, IAPTransactionData b ) => {};
			purchaseFailedEvent			= ( string a, string b , IAPTransactionData c ) => {};
		}


		/// <summary>
		/// Walks the list backwards so removals inside the loop skip nothing. Every entry with the
		/// ID is removed, and the earliest-added one is returned, or null if none matches. Example:
		/// with two pending entries for the same ID, both are removed and the first one added comes
		/// back.
		/// </summary>
		protected ProductVO RemoveProductPendingPurchase( string productID )
		{
			ProductVO result = null;
			ProductVO product = null;
			
			for( int i = _productsPendingPurchase.Count-1; i >= 0; i-- )
			{
				product = _productsPendingPurchase[i];
				if( product.itemID == productID )
				{
					_productsPendingPurchase.Remove( product );
					result = product;
				}
			}

			return result;
		}


		/// <summary>
		/// Searches both configured lists in order. The products string only collects IDs for the
		/// warning, and an early match stops it partway.
		/// </summary>
		protected bool IsProductIDValid( string id )
		{
			string products = string.Empty;

			if( _productsIDs != null )
			{
				foreach( ProductVO p in _productsIDs )
				{
					products += p.itemID + "\n";
					if( p.itemID == id )
					{
						return true;
					}
				}
			}
			if( _subscriptionIDs != null )
			{
				foreach( ProductVO p in _subscriptionIDs )
				{
					products += p.itemID + "\n";
					if( p.itemID == id )
					{
						return true;
					}
				}
			}

			DDebug.LogWarning( "There is no product with id \"" + id + "\". All products ids:\n" + products, DEBUG_LOG_TAG );
			return false;
		}


		/// <summary>
		/// Fills each field that has a source and marks the rest "undefined". With a null product,
		/// transactionID, receipt and receiptSignature keep their empty strings. With no productVO,
		/// as for a restore, source and reason are "undefined".
		/// </summary>
		protected IAPTransactionData BuildIAPTransactionData( Product product = null, ProductVO productVO = null, IPurchaseReceipt receipt = null )
		{
			IAPTransactionData result = new IAPTransactionData( string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty );

			result.transactionSource = productVO != null ? productVO.transactionSource : "undefined";
			result.transactionReason = productVO != null ? productVO.transactionReason : "undefined";

			if( product != null )
			{
				result.transactionID = product.transactionID;
				if( product.hasReceipt && !string.IsNullOrEmpty( product.receipt ) )
				{
					// Parsing goes through the virtual GetPureReceipt and GetReceiptSignature,
					// which return empty strings in this class.
					result.receipt = GetPureReceipt( product.receipt );
					result.receiptSignature = GetReceiptSignature( product.receipt );
				}
				else
				{
					result.receipt = "undefined";
					result.receiptSignature = "undefined";
				}
			}

			if( receipt != null )
			{
				result.orderID = GetOrderID( receipt );
			}
			else
			{
				result.orderID = "undefined";
			}

			return result;
		}


		/// <summary>
		/// These base versions return empty strings; store subclasses override them to read fields
		/// out of the receipt.
		/// </summary>
		protected virtual string GetReceiptSignature( string json )
		{
			return string.Empty;
		}


		protected virtual string GetPureReceipt( string json )
		{
			return string.Empty;
		}


		protected virtual string GetOrderID( IPurchaseReceipt receipt )
		{
			return string.Empty;
		}
	}
}

/*
 * Keeps a single scene-persistent bridge between the game and the Android store manager returned
 * by IAPsManagerAndroid.GetInstance. On Awake it clones the inspector-configured product and
 * subscription lists, subscribes its private callbacks to the manager's events and starts
 * initialization, retrying once connectivity returns if Initialize reports failure. Public
 * requests for the catalogue, a purchase or a restore are gated on the _initialized and
 * _initializationFailed flags. A refusal caused by failed or pending initialization also starts a
 * new attempt. Results arrive through the manager's events in the Callbacks region, which map
 * product IDs to PurchaseProduct entries and re-raise them on the static events that listeners
 * subscribe to.
 */
using Galnovia.Helpers;
using Galnovia.IAPs;
using Galnovia.Interfaces;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PurchaseController : MonoBehaviour, ICoroutable
{
	/// <summary>
	/// Prefix for the ObscuredPrefs key that records a restored non-consumable; for productID "abc"
	/// the key is "IAPs_abc".
	/// </summary>
	private const string PRODUCT_ID_KEY_PREFIX = "IAPs_";

	#region Singleton
	/// <summary>
	/// Assigned unconditionally in InitializePurchases and cleared in OnDestroy, so a second
	/// controller would overwrite it.
	/// </summary>
	private static PurchaseController s_instance = null;
	#endregion

	/// <summary>
	/// These inspector originals, not the clones, are what the purchase and restore callbacks
	/// search by productID.
	/// </summary>
	[SerializeField]
	private List<PurchaseProduct> _Products = null;
	[SerializeField]
	private List<PurchaseProduct> _Subscriptions = null;

	/// <summary>
	/// Static events outlive the component, so ClearEvents replaces every handler when it is
	/// destroyed.
	/// </summary>
	public static event Action OnInitializeSuccessEvt;
	public static event Action<string> OnInitializeFailedEvt;

	public static event Action<List<PurchaseProduct>, List<PurchaseProduct>> OnAvailableProductsReceivedEvt;
	public static event Action<string> OnAvailableProductsFailedEvt;

	public static event Action<PurchaseProduct, IAPTransactionData> OnPurchaseSuccessEvt;
	public static event Action<string, string, IAPTransactionData> OnPurchaseFailedEvt;

	public static event Action OnRestoreSuccessEvt;
	public static event Action<string> OnRestoreFailedEvt;

	public static event Action<PurchaseProduct, IAPTransactionData> OnProductRestoredEvt;
	public static event Action<PurchaseProduct, IAPTransactionData> OnSubscriptionRestoredEvt;


	#region Singleton
	public static PurchaseController Instance
	{
		get
		{
			return s_instance;
		}
	}
	#endregion

	public static bool AvailableProductsReceived
	{
		get; private set;
	}

	/// <summary>
	/// Obtained in InitializePurchases; the public methods that talk to the store dereference it
	/// without a null check, so they rely on Awake having run.
	/// </summary>
	private IAPsManager _IAPsManager = null;
	/// <summary>
	/// Working copies of the inspector lists; their VOs are sent to Initialize, and
	/// SetAvailableProducts writes store prices into them.
	/// </summary>
	private List<PurchaseProduct> _products = null;
	private List<PurchaseProduct> _subscriptions = null;

	/// <summary>
	/// Both start false; OnInitiailzeSuccess sets the pair to true/false and OnInitiailzeFailed
	/// sets it to false/true, so at most one is ever true.
	/// </summary>
	private bool _initialized = false;
	private bool _initializationFailed = false;

	/// <summary>
	/// Set when a purchase is handed to the manager and cleared only in the purchase success and
	/// failure callbacks, so one outstanding purchase blocks all others until the store answers.
	/// </summary>
	private bool _purchaseInProgress = false;


	//=================================================================
	//=================================================================
	#region MonoBehaviour
	//=================================================================
	private void Awake()
	{
		// Just to be sure
		GameObject.DontDestroyOnLoad(gameObject);
		// Called in Awake, so Instance is assigned before other objects' Start methods run.
		InitializePurchases();
	}

	private void OnDestroy()
	{
		// Handlers are replaced with empty delegates rather than left subscribed, so listeners
		// from unloaded scenes are released and the null checks before each raise still pass.
		ClearEvents();

		s_instance = null;
	}
	#endregion


	//=================================================================
	//=================================================================
	#region Public
	//=================================================================
	public bool IsInitialized()
	{
		return _initialized;
	}

	public void RequestAvailableProducts()
	{
		// Once initialization has failed, each request is refused and starts a new attempt; one that
		// succeeds clears the flag.
		if (_initializationFailed)
		{
			DDebug.LogError("IAPs failed to initialize.", Log.Tag.IAP);
			InitializeIAPsManager();
			if (OnAvailableProductsFailedEvt != null) OnAvailableProductsFailedEvt(Error.IAPS_NOT_AVAILABLE);
			return;
		}

		// The catalogue request is still sent to the manager, whether or not this initialization
		// attempt has completed.
		if (!_initialized)
			InitializeIAPsManager();

		_IAPsManager.GetAvailableProducts();
	}

	public void PurchaseProduct(PurchaseProduct productInfo, string transactionSource, string transactionReason = "")
	{
		// Unity's overloaded == reports a destroyed component as null, so this catches calls made
		// through a stale reference.
		if (this == null)
		{
			DDebug.LogError("Fatal error: this == null.", Log.Tag.IAP);
			return;
		}

		// Checks run in a fixed order: failed initialization, null product, empty ID, not yet
		// initialized, purchase in progress. Each one raises OnPurchaseFailedEvt with the matching
		// Error text and wraps the caller's source and reason in IAPTransactionData.
		if (_initializationFailed)
		{
			DDebug.LogError("IAPs failed to initialize.", Log.Tag.IAP);
			InitializeIAPsManager();
			if (OnPurchaseFailedEvt != null) OnPurchaseFailedEvt(Error.IAPS_NOT_AVAILABLE, productInfo != null ? productInfo.productID : null, new IAPTransactionData(transactionSource, transactionReason));
			return;
		}

		if (productInfo == null)
		{
			DDebug.LogError("Null reference argument.", Log.Tag.IAP);
			if (OnPurchaseFailedEvt != null) OnPurchaseFailedEvt(Error.NO_IAP_PRODUCT, null, new IAPTransactionData(transactionSource, transactionReason));
			return;
		}

		if (string.IsNullOrEmpty(productInfo.productID))
		{
			DDebug.LogError("Invalid product ID - empty or null.", Log.Tag.IAP);
			if (OnPurchaseFailedEvt != null) OnPurchaseFailedEvt(Error.INVALID_PRODUCT_ID, productInfo.productID, new IAPTransactionData(transactionSource, transactionReason));
			return;
		}

		if (!_initialized)
		{
			DDebug.LogError("======================= not initialized " + productInfo.productID, string.Empty);
			InitializeIAPsManager();
			if (OnPurchaseFailedEvt != null) OnPurchaseFailedEvt(Error.NOT_INITIALIZED_YET, productInfo.productID, new IAPTransactionData(transactionSource, transactionReason));
			return;
		}

		if (_purchaseInProgress)
		{
			DDebug.LogError("======================= purchase in progress " + productInfo.productID, string.Empty);
			if (OnPurchaseFailedEvt != null) OnPurchaseFailedEvt(Error.PURCHASE_IN_PROGRESS, productInfo.productID, new IAPTransactionData(transactionSource, transactionReason));
			return;
		}

		_purchaseInProgress = true;

		DDebug.LogError("======================= purchasing " + productInfo.productID, string.Empty);

		// The manager receives the Android ID (productID) and the consumable flag, together with
		// the caller's source and reason.
		_IAPsManager.PurchaseProduct(productInfo.productID, productInfo.Consumable, transactionSource, transactionReason);
	}

	public void RestorePurchases()
	{
		if (_initializationFailed)
		{
			DDebug.LogError("IAPs failed to initialize. Cant restore products", Log.Tag.IAP);
			InitializeIAPsManager();
			if (OnRestoreFailedEvt != null) OnRestoreFailedEvt(Error.IAPS_NOT_AVAILABLE);
			return;
		}

		// Unlike RequestAvailableProducts, a restore before initialization is refused with
		// NOT_INITIALIZED_YET, and the caller has to retry after OnInitializeSuccessEvt.
		if (!_initialized)
		{
			InitializeIAPsManager();
			if (OnRestoreFailedEvt != null) OnRestoreFailedEvt(Error.NOT_INITIALIZED_YET);
			return;
		}

		_IAPsManager.RestoreProducts();
	}
		
	public DateTime GetSubscriptionExpirationDate(string subscriptionID)
	{
		return _IAPsManager.GetSubscriptionExpirationDate(subscriptionID);
	}

	/// <summary>
	/// Replaces only the inspector list, which the callbacks search and InitializeIAPsManager
	/// marks; _subscriptions, cloned in InitializePurchases, is not rebuilt.
	/// </summary>
	public void SetSubscriptions(List<PurchaseProduct> subscriptionsList)
	{
		_Subscriptions = subscriptionsList;
	}
	#endregion


	//=================================================================
	//=================================================================
	#region Initialization
	//=================================================================
	private void InitializePurchases()
	{
		DDebug.Log("Purchase Controller initialization", Log.Tag.IAP);

		s_instance = this;

		// The clones, not the inspector entries, go to the manager and receive prices. Because
		// Clone shares the PriceData instance, a price written on a clone also shows on its
		// original.
		_products = new List<PurchaseProduct>();
		_subscriptions = new List<PurchaseProduct>();

		PurchaseProduct clone = null;
		foreach (var p in _Products)
		{
			clone = p.Clone();
			_products.Add(clone);
		}

		foreach (var s in _Subscriptions)
		{
			clone = s.Clone();
			_subscriptions.Add(clone);
		}

		// Each handler is added once here, so InitializeIAPsManager can run many times without
		// subscribing again.
		_IAPsManager = IAPsManagerAndroid.GetInstance();
		_IAPsManager.initializeSuccessEvent += OnInitiailzeSuccess;
		_IAPsManager.initializeFailEvent += OnInitiailzeFailed;
		_IAPsManager.availableProductsReceivedEvent += OnAvailableProductsReceived;
		_IAPsManager.availableProductsFailedEvent += OnAvailableProductsFailed;
		_IAPsManager.restoreSuccessEvent += OnRestoreSuccess;
		_IAPsManager.restoreFailedEvent += OnRestoreFail;
		_IAPsManager.purchaseSuccessEvent += OnProductPurchaseSuccess;
		_IAPsManager.purchaseFailedEvent += OnProductPurchaseFail;
		_IAPsManager.productRestoredEvent += OnProductRestored;

		InitializeIAPsManager();
	}

	private void InitializeIAPsManager()
	{
		// Re-entry guard: retries from refused requests and from WaitForInternet stop here once
		// initialization has succeeded.
		if (_initialized)
			return;

		DDebug.Log("Initializing IAPsManager", Log.Tag.IAP);

		if (_Subscriptions == null)
			_Subscriptions = new List<PurchaseProduct>();

		if (_Products == null)
			_Products = new List<PurchaseProduct>();

		// Marks the inspector subscription entries; the clones passed below keep whatever
		// IsSubscription value they had when they were cloned.
		foreach (var s in _Subscriptions)
			s.IsSubscription = true;

		// On a false return, the coroutine below waits for connectivity and calls this method
		// again. Failures reported later arrive through initializeFailEvent and OnInitiailzeFailed
		// instead.
		var success = _IAPsManager.Initialize(this, GetProductsVOs(_products), GetProductsVOs(_subscriptions));
		if (!success)
			StartCoroutine(WaitForInternet());
	}

	private IEnumerator WaitForInternet()
	{
		Debug.Log("===> Waiting for internet");
		// Polls once a second; if the device is already reachable, the retry happens on the first
		// pass.
		while(Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return new WaitForSeconds(1f);
		}

		Debug.Log("Trying initialize again");
		InitializeIAPsManager();
	}

	/// <summary>
	/// Null in gives null out; otherwise each entry becomes a ProductVO with its productID and
	/// Consumable flag, in list order.
	/// </summary>
	private List<ProductVO> GetProductsVOs(List<PurchaseProduct> products)
	{
		if (products == null)
			return null;

		List<ProductVO> result = new List<ProductVO>();
		foreach (var p in products)
			result.Add(new ProductVO(p.productID, p.Consumable));

		return result;
	}

	public List<PurchaseProduct> GetSubscriptionList()
	{
		// Callers get null instead of an empty list, and a non-null result is the live list, not a
		// copy.
		if (_subscriptions == null || _subscriptions.Count == 0)
			return null;

		return _subscriptions;
	}
	#endregion


	//=================================================================
	//=================================================================
	#region Events clearing
	//=================================================================
	private void ClearEvents()
	{
		// Each event gets a no-op delegate, which drops every existing subscriber.
		OnInitializeSuccessEvt  				= () => { };
		OnInitializeFailedEvt   				= (s) => { };
		OnAvailableProductsReceivedEvt     		= (l1, l2) => { };
		OnAvailableProductsFailedEvt      		= (s) => { };
		OnPurchaseSuccessEvt   			     	= (p, d) => { };
		OnPurchaseFailedEvt    			     	= (s1, s2, d) => { };
		OnRestoreSuccessEvt     		        = () => { };
		OnRestoreFailedEvt      		        = (s) => { };
		OnProductRestoredEvt          			= (p, d) => { };
		OnSubscriptionRestoredEvt       		= (p, d) => { };
	}
	#endregion


	//=================================================================
	//=================================================================
	#region Utils
	//=================================================================
	private List<PurchaseProduct> SetAvailableProducts(List<PurchaseProduct> from, Dictionary<string, StoreItemVO> availableStoreItems)
	{
		// Entries found in the store map get its price and are returned in input order; missing
		// ones have their price reset and are left out. For inputs [a, b] and a store holding only
		// a, the result is [a], and b's price text is "BUY".
		List<PurchaseProduct> available = new List<PurchaseProduct>();
		foreach (var item in from)
		{
			if (availableStoreItems.ContainsKey(item.productID))
			{
				item.SetPrice(availableStoreItems[item.productID]);
				available.Add(item);
			}
			else
			{
				item.SetPrice(null);
				DDebug.LogWarning("Product '" + item.productID + "' is not available in IAB.", Log.Tag.IAP);
			}
		}

		return available;
	}

	private PurchaseProduct GetProductInfoForID(string id, List<PurchaseProduct> productsList)
	{
		if (productsList != null && productsList.Count > 0)
		{
			foreach (var product in productsList)
			{
				if (product.productID == id)
					return product;
			}
		}

		return null;
	}
	#endregion


	//=================================================================
	//=================================================================
	#region Callbacks
	//=================================================================
	private void OnInitiailzeSuccess()
	{
		_initialized = true;
		_initializationFailed = false;
		DDebug.Log("Initialization of IAPsManager success", Log.Tag.IAP);

		if (OnInitializeSuccessEvt != null) OnInitializeSuccessEvt();

		// A successful initialization requests the catalogue straight away, so
		// OnAvailableProductsReceivedEvt follows without a separate call.
		RequestAvailableProducts();
	}

	private void OnInitiailzeFailed(string message)
	{
		_initialized = false;
		_initializationFailed = true;

		DDebug.LogError("Could not initialize IAPs:\n" + message, Log.Tag.IAP);

		// With no connectivity, the manager's message is replaced by the user-facing CANT_CONNECT
		// text.
		if (Application.internetReachability == NetworkReachability.NotReachable)
			message = Error.CANT_CONNECT;

		if (OnInitializeFailedEvt != null) OnInitializeFailedEvt(message);
	}

	private void OnAvailableProductsReceived(List<StoreItemVO> storeItemsVOs)
	{
		var availableStoreItems = new Dictionary<string, StoreItemVO>();

		// Dictionary.Add throws if two store items share an itemID.
		foreach (var storeItemVO in storeItemsVOs)
			availableStoreItems.Add(storeItemVO.itemID, storeItemVO);

		// Prices go into the cloned lists; because each clone shares its PriceData with its
		// inspector entry, the originals show the same price.
		var availableProducts = SetAvailableProducts(_products, availableStoreItems);
		var availableSubscriptions = SetAvailableProducts(_subscriptions, availableStoreItems);

		DDebug.Log("Available products received and mapped to Products", Log.Tag.IAP);

		if (OnAvailableProductsReceivedEvt != null) OnAvailableProductsReceivedEvt(availableProducts, availableSubscriptions);
	}

	private void OnAvailableProductsFailed(string message = "")
	{
		DDebug.Log("Available products failed: \n" + message, Log.Tag.IAP);

		if (Application.internetReachability == NetworkReachability.NotReachable)
			message = Error.CANT_CONNECT;

		if (OnAvailableProductsFailedEvt != null) OnAvailableProductsFailedEvt(message);
	}

	private void OnRestoreSuccess()
	{
		DDebug.Log("All products successfully restored", Log.Tag.IAP);

		if (OnRestoreSuccessEvt != null) OnRestoreSuccessEvt();
	}

	private void OnRestoreFail(string message = "")
	{
		DDebug.Log("Products restore failed", Log.Tag.IAP);

		if (OnRestoreFailedEvt != null) OnRestoreFailedEvt(message);
	}

	private void OnProductPurchaseSuccess(string productID, IAPTransactionData transactionData)
	{
		_purchaseInProgress = false;
		DDebug.Log("Product of id: \"" + productID + "\" successfully purchased", Log.Tag.IAP);
		// The lookup searches the inspector lists, products first; an ID found in neither still
		// raises the event, with a null PurchaseProduct.
		PurchaseProduct productInfo = GetProductInfoForID(productID, _Products);
		if (productInfo == null)
			productInfo = GetProductInfoForID(productID, _Subscriptions);

		if (OnPurchaseSuccessEvt != null) OnPurchaseSuccessEvt(productInfo, transactionData);
	}

	private void OnProductPurchaseFail(string message, string productID, IAPTransactionData transactionData)
	{
		DDebug.Log("Product " + productID + " purchase failed: \n" + message, Log.Tag.IAP);

		PurchaseProduct productInfo = GetProductInfoForID(productID, _Products);
		if (productInfo == null)
			productInfo = GetProductInfoForID(productID, _Subscriptions);

		// Cleared whatever the failure message is, so any failure unblocks the next purchase.
		_purchaseInProgress = false;

		if (OnPurchaseFailedEvt != null) OnPurchaseFailedEvt(message, productID, transactionData);
	}

	private void OnProductRestored(string productID, IAPTransactionData transactionData)
	{
		DDebug.LogError("============== OnProductRestored", string.Empty);

		// Products are searched first. isSubscription is set as soon as that search misses, and
		// the method exits if the subscription search misses too.
		PurchaseProduct productInfo = GetProductInfoForID(productID, _Products);
		bool isSubscription = false;
		if (productInfo == null)
		{
			productInfo = GetProductInfoForID(productID, _Subscriptions);
			isSubscription = true;
		}

		if (productInfo == null)
		{
			DDebug.LogError("Couldnt find restored product: \"" + productID + "\"", string.Empty);
			return;
		}

		// Consumables are forwarded on every restore, without checking the stored flag.
		if (productInfo.Consumable)
		{
			DDebug.LogError("Unusual case - restoring consumable product \"" + productID + "\"", Log.Tag.IAP);

			if (isSubscription)
			{
				DDebug.LogError("Restoring subscription which is marked as consumable product", string.Empty);

				if (OnSubscriptionRestoredEvt != null) OnSubscriptionRestoredEvt(productInfo, transactionData);
			}
			else
			{
				if (OnProductRestoredEvt != null) OnProductRestoredEvt(productInfo, transactionData);
			}
		}
		else
		{
			// Subscriptions are forwarded on every restore, but a non-consumable product only the
			// first time. For example, the first restore of "abc" sets IAPs_abc and raises
			// OnProductRestoredEvt; because ObscuredPrefs persists between runs, later restores
			// find the flag, log a warning and stop.
			if (isSubscription || !ObscuredPrefs.GetBool(PRODUCT_ID_KEY_PREFIX + productInfo.productID))
			{
				ObscuredPrefs.SetBool(PRODUCT_ID_KEY_PREFIX + productInfo.productID, true);

				if (isSubscription)
				{
					if (OnSubscriptionRestoredEvt != null) OnSubscriptionRestoredEvt(productInfo, transactionData);
				}
				else
				{
					if (OnProductRestoredEvt != null) OnProductRestoredEvt(productInfo, transactionData);
				}

			}
			else
			{
				DDebug.LogWarning("Won't restore \"" + productID + "\" - already restored", string.Empty);
				return;
			}
		}
	}
	#endregion

	/// <summary>
	/// These explicit ICoroutable members forward to MonoBehaviour; the controller is passed to the
	/// manager's Initialize as this.
	/// </summary>
	Coroutine ICoroutable.StartCoroutine(IEnumerator routine)
	{
		return StartCoroutine(routine);
	}

	void ICoroutable.StopCoroutine(Coroutine routine)
	{
		StopCoroutine(routine);
	}

	void ICoroutable.StopAllCoroutines()
	{
		StopAllCoroutines();
	}


	//=================================================================
	//=================================================================
	public struct Error
	{
		/// <summary>
		/// Message texts passed as the first argument of the failure events; CANT_CONNECT also
		/// replaces manager messages when the device is offline.
		/// </summary>
		public const string PURCHASE_IN_PROGRESS = "Another purchase hasn't finished yet";
		public const string PURCHASE_CANCELED = "Purchase has been canceled by the user.";
		public const string NOT_INITIALIZED_YET = "Sorry, we can't connect to the store. check your internet connection";
		public const string CANT_CONNECT = "Sorry, connection with the store cannot be established. Check your internet";
		public const string IAPS_NOT_AVAILABLE = "Sorry, In App Purchases failed to initialize";
		public const string NO_IAP_PRODUCT = "Invalid product info";
		public const string INVALID_PRODUCT_ID = "Invalid product ID - empty or null";
	}
}

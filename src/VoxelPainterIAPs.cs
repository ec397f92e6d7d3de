/*
 * Buys and restores a single subscription through PurchaseController and keeps its ID and
 * expiration date in ObscuredPrefs. Awake subscribes to PurchaseController's static events and
 * Start requests the product list. The controller's callbacks then verify a saved subscription,
 * finish a pending purchase or end a restore. Each public request stores the caller's success and
 * fail delegates, sets an in-progress flag, and the matching handler invokes one delegate, clears
 * the flag and swaps the delegates for no-ops. The saved ID and date define a cached
 * SubscriptionState that other code reads through GetSubscriptionState.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia.Helpers;

public class VoxelPainterIAPs : MonoBehaviour
{
	#region Types
	
	public struct IAPsIDs
	{
        public const string weeklySubscription = "mobi.galnovia.threedcolorbynumber.premium.m";
        public const string monthlySubscription = "mobi.galnovia.threedcolorbynumber.premium.m";
    }
	
	/// <summary>
	/// undefined marks a cache that has not been computed yet; DefineSubscriptionState only ever
	/// yields none, active or expired.
	/// </summary>
	public enum SubscriptionState
	{
		none = 0,
		active,
		expired,
		undefined,
	}
	#endregion


	private const string SUBSCRIPTION_ID_KEY = "VoxelPainterIAPs.subscriptionID";
	private const string SUBSCRIPTION_EXPIRATION_DATE_KEY = "VoxelPainterIAPs.subscriptionExpiationDate";
	/// <summary>
	/// A purchase or restore stores now plus 30 days; re-verifying an expired record adds the grace
	/// days as well, so it stores now plus 33.
	/// </summary>
	private const int DEFAULT_SUBSCRIPTION_DAYS = 30;
	private const int DEFAULT_SUBSCRIPTION_GRACE_DAYS = 3;

	/// <summary>
	/// Static so it can be read without the instance; it becomes true once a stored subscription
	/// has been checked against the store, or when no ID was stored.
	/// </summary>
	private static bool _subscriptionsVerified;

	private bool _purchaseEventsRegistered;
	/// <summary>
	/// True while a buy waits for the product list, so the product handlers know whether to
	/// continue that purchase or fail it.
	/// </summary>
	private bool _autoPurchase;
	private bool _purchaseInProgress;
	/// <summary>
	/// The two in-progress flags make a second buy or restore request fail at once instead of
	/// overwriting the pending delegates.
	/// </summary>
	private bool _restoreInProgress;

	/// <summary>
	/// Stays null until the first product response; BuySubscription treats null as not fetched yet
	/// and an empty list as nothing to sell.
	/// </summary>
	private List<PurchaseProduct> _subscriptionsList;

	private Action<string, string> _onSubscribeSuccess;   //  (title, reason)
	private Action<string, string> _onSubscribeFail;      //  (title, reason)
	private Action<string, string> _onRestoreSuccess;     //  (title, reason)
	private Action<string, string> _onRestoreFail;        //  (title, reason)

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it holds the most recently awakened component.
    /// </summary>
    public static VoxelPainterIAPs Instance;

	public static string SubscriptionID => IAPsIDs.monthlySubscription;

	// main events
	public static event Action OnSubscriptionActiveEvt;
	public static event Action OnSubscriptionsVerifiedEvt;
	public static event Action OnIAPsInitializedEvt;
	public static event Action<PurchaseProduct, IAPTransactionData, string, string> OnSubscriptionBoughtEvt;
	public static event Action<PurchaseProduct, string, string> OnSubscriptionCheckoutInitEvt;   //  buy request completed, popup pops, etc.
	public static event Action<string, string, IAPTransactionData> OnPurchaseFail;               //  productId, rejectReason, transactionData
	public static event Action<string> OnRestoreFail;                                             //  rejectReason


	public static bool IsSubscriptionVerified => _subscriptionsVerified;

	/// <summary>
	/// default(DateTime), i.e. DateTime.MinValue, serves as the no-date marker both for a missing
	/// pref and for the store's answer.
	/// </summary>
	private static readonly DateTime s_defaultDateTime = default;

	/// <summary>
	/// A cached active state does not change when the clock passes the expiration; only a save, a
	/// clear or the first lazy read recomputes it.
	/// </summary>
	private static SubscriptionState s_cachedSubscriptionState = SubscriptionState.undefined;

	#region Static Methods

	/// <summary>
	/// Writing the ID and date together and then recomputing keeps the cached state in step with
	/// the prefs.
	/// </summary>
	private static void SaveSubscriptionExpirationDate (DateTime date, string id)
	{
		ObscuredPrefs.SetString(SUBSCRIPTION_ID_KEY, id);
		SaveTimeStampForKey(date, SUBSCRIPTION_EXPIRATION_DATE_KEY);
		DefineSubscriptionState();
	}

	private static DateTime GetSubscriptionExpirationDate ()
	{
		return GetTimeStampForKey(SUBSCRIPTION_EXPIRATION_DATE_KEY);
	}

	private static void ClearSubscription ()
	{
		ObscuredPrefs.DeleteKey(SUBSCRIPTION_ID_KEY);
		ObscuredPrefs.DeleteKey(SUBSCRIPTION_EXPIRATION_DATE_KEY);
		DefineSubscriptionState();
	}

	private static string GetSubscriptionID ()
	{
		return ObscuredPrefs.GetString(SUBSCRIPTION_ID_KEY, string.Empty);
	}

	private static void SaveTimeStampForKey (DateTime timeStamp, string key)
	{
		// ToBinary packs the ticks and DateTimeKind into one long, which GetTimeStampForKey turns
		// back into the same instant with long.Parse and FromBinary.
		ObscuredPrefs.SetString(key, timeStamp.ToBinary().ToString());
		ObscuredPrefs.Save();
	}

	private static DateTime GetTimeStampForKey (string key)
	{
		string timestampStr = ObscuredPrefs.GetString(key, string.Empty);
		// A missing key yields MinValue, which is earlier than any current time, so a saved ID
		// with no date reads as expired.
		return string.IsNullOrEmpty(timestampStr) ? s_defaultDateTime : DateTime.FromBinary(long.Parse(timestampStr));
	}

	/// <summary>
	/// Example: with an empty ID the result is none; with an ID and a date one day ago it is
	/// expired; with an ID and a date in the future it is active.
	/// </summary>
	private static SubscriptionState DefineSubscriptionState ()
	{
		DateTime expirationDate = GetSubscriptionExpirationDate();
		DDebug.LogError("============== DefineSubscriptionState() expirationDate = " + expirationDate);

		if (string.IsNullOrEmpty(GetSubscriptionID()))
		{
			s_cachedSubscriptionState = SubscriptionState.none;
		}
		else if (expirationDate < DateTime.UtcNow)
		{
			s_cachedSubscriptionState = SubscriptionState.expired;
		}
		else
		{
			s_cachedSubscriptionState = SubscriptionState.active;
			return SubscriptionState.active;
		}

		return s_cachedSubscriptionState;
	}

	/// <summary>
	/// Computes the state lazily on first use and afterwards returns the cached value.
	/// </summary>
	public static SubscriptionState GetSubscriptionState ()
	{
		if (s_cachedSubscriptionState == SubscriptionState.undefined)
		{
			return DefineSubscriptionState();
		}

		return s_cachedSubscriptionState;
	}

#endregion //  Static Methods

#region MonoBehaviour

	/// <summary>
	/// Registering here, before Start requests products, means the controller's responses already
	/// have handlers.
	/// </summary>
	public void Awake ()
	{
        Instance = this;
		RegisterPurchaseEvents();
	}

	/// <summary>
	/// The controller's events are static, so without unregistering they would keep invoking this
	/// destroyed component.
	/// </summary>
	public void OnDestroy ()
	{
		UnregisterPurchaseEvents();
        Instance = null;
	}

	void Start ()
	{
		GetAvailableProducts();
	}

#endregion //  MonoBehaviour

#region IAPs

	public bool AreIAPsInitialized ()
	{
		if (PurchaseController.Instance == null)
		{
			return false;
		}

		return PurchaseController.Instance.IsInitialized();
	}

	/// <summary>
	/// Reports the outcome through onSuccess or onFailed once a restore handler runs, or at once if
	/// a restore is already running or no controller exists.
	/// </summary>
	public void RestoreSubscription (Action<string, string> onSuccess, Action<string, string> onFailed)
	{
		if (_restoreInProgress)
		{
			onFailed?.Invoke("Restore in progress", "Restore request is already processing");
			return;
		}

		// No-op defaults let the handlers invoke the delegates without null checks.
		_onRestoreSuccess = onSuccess ?? new Action<string, string>((s1,s2) => { });
		_onRestoreFail = onFailed ?? new Action<string, string>((s1,s2) => { });

		if (PurchaseController.Instance == null)
		{
            _onRestoreFail("Error", "PurchaseController not available");
            ClearRestoreCallbacks();
            return;
        }

        // The flag is cleared again by OnSubscriptionRestored, OnRestoreFailed or
        // OnProductRestored.
        _restoreInProgress = true;
        PurchaseController.Instance.RestorePurchases();
	}

	/// <summary>
	/// Starts a subscription purchase; the outcome reaches onSuccess or onFailed through
	/// OnPurchaseSuccess or OnPurchaseFailed, or immediately when the purchase cannot start.
	/// </summary>
	public void BuySubscription (Action<string,string> onSuccess, Action<string, string> onFailed)
	{
        DDebug.LogError("================= BuySubscription");
		if (_purchaseInProgress)
		{
			onFailed?.Invoke("Purchase in progress", "Another purchase is currently processing");
			return;
		}

		_onSubscribeSuccess = onSuccess ?? new Action<string, string>((s1,s2) => { });
		_onSubscribeFail = onFailed ?? new Action<string, string>((s1,s2) => { });
		_autoPurchase = false;

		if (!PurchaseController.Instance.IsInitialized())
		{
            DDebug.LogError("============================= IAPs not initialized");
            // The fields are reset here, so the failure below goes to the onFailed parameter
            // directly.
            ClearSubscriptionCallbacks();

			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				onFailed?.Invoke("Fail", "Purchases not available, no internet connection");
                return;
			}

            onFailed?.Invoke("Fail", "IAPs system not initialized");
		}
		else if (_subscriptionsList == null)
		{
            DDebug.LogError("============================= GetAvailableProducts");
            // The products have not arrived yet, so the purchase is deferred:
            // OnAvailableProductsReceived buys the first subscription once the list arrives, while
            // GetAvailableProducts or OnAvailableProductsFailed report a failure.
            _autoPurchase = true;
            _purchaseInProgress = true;
            GetAvailableProducts();
        }
        else if (_subscriptionsList.Count == 0)
		{
            DDebug.LogError("============================= no subscriptions");
            ClearSubscriptionCallbacks();
            onFailed?.Invoke("Fail", "No subscriptions available to be bought");
		}
		else
		{
			_purchaseInProgress = true;

			PurchaseProduct productToBuy = null;
			// With several subscriptions, the one whose productID equals the remote config value
			// subscription_id is chosen; a single subscription is used directly.
			if (_subscriptionsList.Count > 1)
			{
				foreach (PurchaseProduct product in _subscriptionsList)
				{
					if (product.productID == FirebaseRemoteConfig.GetConfigValue("subscription_id").StringValue)
					{
						productToBuy = product;
						break;
					}
				}
			}
			else
			{
				productToBuy = _subscriptionsList[0];
			}

			// When no entry matches the remote config value, the first subscription is used.
			if (productToBuy == null)
			{
				productToBuy = _subscriptionsList[0];
			}
			PurchaseProduct(productToBuy, "PurchaseGUIController");
            OnSubscriptionCheckoutInitEvt(productToBuy, UI.ShopOpenedBy, UI.ShopModelClicked);
        }
    }

	//  event handling
	private void UnregisterPurchaseEvents ()
	{
		// The flag makes repeated calls harmless and keeps this in step with
		// RegisterPurchaseEvents.
		if (!_purchaseEventsRegistered)
		{
			return;
		}

		PurchaseController.OnInitializeSuccessEvt -= OnPurchaseControllerInitialized;
		PurchaseController.OnAvailableProductsReceivedEvt -= OnAvailableProductsReceived;
		PurchaseController.OnAvailableProductsFailedEvt -= OnAvailableProductsFailed;
		PurchaseController.OnPurchaseSuccessEvt -= OnPurchaseSuccess;
		PurchaseController.OnPurchaseFailedEvt -= OnPurchaseFailed;
		PurchaseController.OnProductRestoredEvt -= OnProductRestored;
		PurchaseController.OnSubscriptionRestoredEvt -= OnSubscriptionRestored;
		PurchaseController.OnRestoreFailedEvt -= OnRestoreFailed;
		PurchaseController.OnRestoreSuccessEvt -= OnRestoreSuccess;
		
		_purchaseEventsRegistered = false;
	}

	private void RegisterPurchaseEvents ()
	{
		if (_purchaseEventsRegistered)
		{
			return;
		}
		// The flag is set before subscribing, so each handler is attached at most once per
		// registration.
		_purchaseEventsRegistered = true;

		PurchaseController.OnInitializeSuccessEvt += OnPurchaseControllerInitialized;
		PurchaseController.OnAvailableProductsReceivedEvt += OnAvailableProductsReceived;
		PurchaseController.OnAvailableProductsFailedEvt += OnAvailableProductsFailed;
		PurchaseController.OnPurchaseSuccessEvt += OnPurchaseSuccess;
		PurchaseController.OnPurchaseFailedEvt += OnPurchaseFailed;
		PurchaseController.OnProductRestoredEvt += OnProductRestored;
		PurchaseController.OnSubscriptionRestoredEvt += OnSubscriptionRestored;
		PurchaseController.OnRestoreFailedEvt += OnRestoreFailed;
		PurchaseController.OnRestoreSuccessEvt += OnRestoreSuccess;
	}

	/// <summary>
	/// The answer comes back through OnAvailableProductsReceived or OnAvailableProductsFailed;
	/// without a controller, only a deferred purchase is failed here.
	/// </summary>
	private void GetAvailableProducts()
    {
		if (PurchaseController.Instance != null)
		{
            PurchaseController.Instance.RequestAvailableProducts();
		}
		else
		{
			DDebug.LogError("Couldnt get available products: PurchaseController.Instance is null", "IAP");
            if (_autoPurchase)
            {
                _autoPurchase = false;
                _onSubscribeFail("Error", "PurchaseController not available");
                ClearSubscriptionCallbacks();
            }
       }
    }

	/// <summary>
	/// Clears _autoPurchase first, so a deferred purchase is started only once; the source string
	/// is passed on to the controller unchanged.
	/// </summary>
	private void PurchaseProduct(PurchaseProduct product, string source, string reason = "")
	{
		_autoPurchase = false;

		if (PurchaseController.Instance != null)
		{
			_purchaseInProgress = true;
			PurchaseController.Instance.PurchaseProduct(product, source, reason);
		}
		else
		{
			DDebug.LogError("PurchaseController.Instance is null. Couldnt purchase requested product: " + product.productID, "IAP");
			_purchaseInProgress = false;
            _onSubscribeFail("Error", "PurchaseController not available");
            ClearSubscriptionCallbacks();
        }
	}

	#region PurchaseController Callback Methods

	/// <summary>
	/// A saved ID is checked against the store's expiration date; with no saved ID there is nothing
	/// to verify. The verified event is raised before the initialized event.
	/// </summary>
	private void OnPurchaseControllerInitialized ()
	{
        DDebug.LogError("============ OnPurchaseControllerInitialized " + GetSubscriptionID() + " - " + GetSubscriptionExpirationDate() + " - " + DateTime.UtcNow);
        DateTime expiration = GetSubscriptionExpirationDate();
        if (!string.IsNullOrEmpty(GetSubscriptionID())) VerifySubscription(expiration);
		else _subscriptionsVerified = true;

        if (OnSubscriptionsVerifiedEvt != null) OnSubscriptionsVerifiedEvt();
        if (OnIAPsInitializedEvt != null) OnIAPsInitializedEvt.Invoke();

        
    }

	/// <summary>
	/// Replaces the cached list on every response, so a later empty answer turns later buys into
	/// the no-subscriptions failure.
	/// </summary>
	private void OnAvailableProductsReceived (List<PurchaseProduct> availableProducts, List<PurchaseProduct> availableSubscriptions)
	{
        DDebug.LogError("============ VoxelPainterIAPs.OnAvailableProductsReceived " + availableSubscriptions);
        _subscriptionsList = availableSubscriptions;
		if (_subscriptionsList.Count == 0)
		{
			DDebug.LogError("No subscriptions available", "IAP");
			if (_autoPurchase)
			{
				_autoPurchase = _purchaseInProgress = false;
				_onSubscribeFail("Fail", "No subscriptions available to be bought");
                ClearSubscriptionCallbacks();
			}
		}
		else if (_autoPurchase)
		{
            // The deferred path takes the first subscription and does not apply the remote config
            // choice that BuySubscription uses.
            PurchaseProduct product = _subscriptionsList[0];
            OnSubscriptionCheckoutInitEvt(product, UI.ShopOpenedBy, UI.ShopModelClicked);
			PurchaseProduct(product, "PurchaseGUIController");
		}
	}

	/// <summary>
	/// Only a deferred purchase is affected; without one, the failure is only logged and the list
	/// stays as it was.
	/// </summary>
	private void OnAvailableProductsFailed (string reason)
	{
		string debugMessage = "Available purchase products request failed:\n" + reason;
		DDebug.LogError(debugMessage, "IAP");

        if (_autoPurchase)
        {
            _autoPurchase = _purchaseInProgress = false;
            _onSubscribeFail("Products not available", reason);
            ClearSubscriptionCallbacks();
        }
    }

	/// <summary>
	/// Stores a new expiration date through SetNewSubscription even when no restore was requested
	/// here, then notifies the caller only if one was.
	/// </summary>
	private void OnSubscriptionRestored (PurchaseProduct subscription, IAPTransactionData transactionData)
	{
		DDebug.Log("Subscription restored: " + subscription.productID, "IAP");
		DateTime expireation = SetNewSubscription(subscription.productID);

        string msg = string.Empty;

		if (_restoreInProgress)
		{
			_restoreInProgress = false;
			_onRestoreSuccess("Success", "Subscription was successfully restored." + msg);
			ClearRestoreCallbacks();
		}
	}

	private void OnRestoreSuccess ()
	{

	}

	/// <summary>
	/// The static OnRestoreFail event is raised only for a restore started through
	/// RestoreSubscription.
	/// </summary>
	private void OnRestoreFailed (string reason)
	{
		string debugMessage = "Restore failed:\n" + reason;
		DDebug.LogError(debugMessage, "IAP");

		if (_restoreInProgress)
		{
            OnRestoreFail?.Invoke(reason);

			_restoreInProgress = false;
            _onRestoreFail?.Invoke("Fail", reason);
            ClearRestoreCallbacks();
		}
	}

	/// <summary>
	/// A restored product that is not a subscription ends a pending restore as a failure that names
	/// its ID.
	/// </summary>
	private void OnProductRestored (PurchaseProduct product, IAPTransactionData transactionData)
	{
		string debugMessage = "Products restore not handled";
		DDebug.LogError(debugMessage, "IAP");

        if (_restoreInProgress)
        {
            _restoreInProgress = false;
            _onRestoreFail("Error", "Wrong product restored, ID: " + product.productID);
            ClearRestoreCallbacks();
        }
	}

	private void OnPurchaseFailed (string reason, string productID, IAPTransactionData transactionData)
	{
		// Null values are replaced with empty strings so the log text and the listeners always get
		// strings.
		if (reason == null) reason = string.Empty;
		if (productID == null) productID = string.Empty;

		_purchaseInProgress = false;
		_autoPurchase = false;

		string debugMessage = "Purchase of \"" + productID + "\" has failed:\n" + reason;
		DDebug.LogError(debugMessage, "IAP");

        _onSubscribeFail("Purchase Failed", reason);
        OnPurchaseFail?.Invoke(productID, reason, transactionData);
        ClearSubscriptionCallbacks();
    }

	/// <summary>
	/// Both flags are cleared before the callbacks run, so a callback can start a new purchase at
	/// once.
	/// </summary>
	private void OnPurchaseSuccess (PurchaseProduct product, IAPTransactionData transactionData)
	{
		_purchaseInProgress = _autoPurchase = false;

		if (product.IsSubscription)
		{
            DDebug.LogError("Product \"" + product.productID + "\" successfully purchased");
			SetNewSubscription(product.productID);

			_onSubscribeSuccess("Success", "Your subscription was successfully purchased");
            OnSubscriptionBoughtEvt?.Invoke(product, transactionData, UI.ShopOpenedBy, UI.ShopModelClicked);
		}
		else
		{
			// A successful purchase of a non-subscription product is still reported to the caller
			// as a failure.
			_onSubscribeFail("Purchase Failed", "Unidentified product: " + product.productID);
			DDebug.LogError("Not handled product bought: \"" + product.productID + "\"", "IAP");
		}

		// Runs on both branches, so each purchase result reaches the caller's delegates once.
		ClearSubscriptionCallbacks();
    }

    #endregion //  PurchaseController Callback Methods

    #endregion //  IAPs

    #region Subscriptions


    /// <summary>
    /// Compares the locally saved expiration with the store's and either clears the record, extends
    /// it, or leaves it unchanged. It does nothing if the controller is not initialized or no ID is
    /// saved.
    /// </summary>
    private void VerifySubscription (DateTime currExpirationDate)
	{
        DDebug.LogError("============== VerifySubscription");
        if (!PurchaseController.Instance.IsInitialized())
		{
			return;
		}

		string id = GetSubscriptionID();
		if (string.IsNullOrEmpty(id))
		{
			return;
		}
		DateTime subsExpirationDate = PurchaseController.Instance.GetSubscriptionExpirationDate(id);
		// The store returning MinValue removes the ID and date, which makes the state none so the
		// expired branch below is skipped.
		if (subsExpirationDate == s_defaultDateTime) ClearSubscription(); //  that means subscription is not active

		if (GetSubscriptionState() == SubscriptionState.expired)
		{
            DDebug.LogError("============== VerifySubscription expired");
            DateTime utcNow = DateTime.UtcNow;
            // Example: if the local date expired yesterday but the store reports a date after now,
            // the local date becomes now plus 33 days and the active event fires.
            if (subsExpirationDate > utcNow)
			{
                DDebug.LogError("============== VerifySubscription setting new expiration date");
                SaveSubscriptionExpirationDate(utcNow.AddDays(DEFAULT_SUBSCRIPTION_DAYS + DEFAULT_SUBSCRIPTION_GRACE_DAYS), id);
				if (OnSubscriptionActiveEvt != null)
				{
					OnSubscriptionActiveEvt();
				}
            }
		}

		_subscriptionsVerified = true;
	}

	/// <summary>
	/// Records a purchased or restored subscription. It returns the expiration date that now
	/// applies, the store's past date when the store reports no future expiration, or MinValue when
	/// the controller is not initialized.
	/// </summary>
	private DateTime SetNewSubscription(string subscriptionID)
	{
		DateTime utcNow = DateTime.UtcNow;
		if (PurchaseController.Instance.IsInitialized())
		{
			DateTime subsExpirationDate = PurchaseController.Instance.GetSubscriptionExpirationDate(subscriptionID);
			if (subsExpirationDate > utcNow)
			{
                // A saved local date later than the store's is kept as it is, without saving and
                // without raising the active event.
                if (GetSubscriptionExpirationDate() > subsExpirationDate)
				{
                    return GetSubscriptionExpirationDate();
                }
                // The saved date is now plus 30 days rather than the store's date; the store's
                // date only decides whether the subscription is active.
                subsExpirationDate = utcNow.AddDays(DEFAULT_SUBSCRIPTION_DAYS);
				{
                    SaveSubscriptionExpirationDate(subsExpirationDate, subscriptionID);
                }
				if (OnSubscriptionActiveEvt != null)
				{
					OnSubscriptionActiveEvt();
				}
                DDebug.LogError("=================== SetNewSubscription expirationDate = " + subsExpirationDate + " , currDate = " + utcNow);
            }
			else
			{
				DDebug.LogError("Error - subscription expiration date <= current date. Subscription is not active", "IAP");
			}

			return subsExpirationDate;
		}
		else
		{
			// Without an initialized controller the purchase is trusted for the default period,
			// and the method falls through to return MinValue.
			DDebug.LogError("Error - somehow purchase controller is not initialized. Saving some default period", "IAP");
			SaveSubscriptionExpirationDate(utcNow.AddDays(DEFAULT_SUBSCRIPTION_DAYS), subscriptionID);
			if (OnSubscriptionActiveEvt != null)
			{
				OnSubscriptionActiveEvt();
			}
		}
		return s_defaultDateTime;
	}

	/// <summary>
	/// No-op delegates replace the caller's ones, so later controller events cannot reach a caller
	/// whose request has already finished.
	/// </summary>
	private void ClearSubscriptionCallbacks ()
	{
		_onSubscribeSuccess = new Action<string, string>((s1,s2) => { });
		_onSubscribeFail = new Action<string, string>((s1,s2) => { });
	}

	private void ClearRestoreCallbacks ()
	{
		_onRestoreSuccess = new Action<string, string>((s1, s2) => { });
		_onRestoreFail = new Action<string, string>((s1, s2) => { });
	}

#endregion //  Subscription
}

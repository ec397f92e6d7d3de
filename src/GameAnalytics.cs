/*
 * Collects gameplay, purchase, ad and retention signals from other parts of the game and forwards
 * each as an event or user property to up to three analytics backends: Firebase, Fabric Answers
 * and AppsFlyer. Start launches a coroutine that waits one frame, subscribes every handler to the
 * game's static events, sets `_initialized`, and only then logs app start, the AppsFlyer ID and
 * retention. The Fabric and AppsFlyer paths drop calls made before `_initialized` is set. Firebase
 * calls made before the SDK is ready are parked in two dictionaries and replayed when
 * `FirebaseStartup.OnInitialized` fires. Per-install counters and name lists live in PlayerPrefs,
 * so they survive restarts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Galnovia.Ads;
using Fabric.Answers;
using Firebase.Analytics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class GameAnalytics : MonoBehaviour
{
    /// <summary>
    /// Separator used to join and split the model-name lists stored as a single PlayerPrefs string,
    /// e.g. ["cat","dog"] is saved as "cat;dog".
    /// </summary>
    public const string LIST_SEPARATOR = ";";
    /// <summary>
    /// PlayerPrefs keys: each *_COUNT_KEY holds an int tally and the matching *_NAMES_KEY holds the
    /// names already counted, so SetFirebaseUserPropertyOnce can count each model once per install.
    /// </summary>
    public const string SHARES_COUNT_KEY = "GameAnalytics.SHARES_COUNT_KEY";
    public const string SHARED_MODELS_NAMES_KEY = "GameAnalytics.SHARED_MODELS_NAMES_KEY";
    public const string MODELS_STARTED_COUNT_KEY = "GameAnalytics.MODELS_STARTED_COUNT_KEY";
    public const string STARTED_MODELS_NAMES_KEY = "GameAnalytics.STARTED_MODELS_NAMES_KEY";
    public const string MODELS_FINISHED_COUNT_KEY = "GameAnalytics.MODELS_FINISHED_COUNT_KEY";
    public const string FINISHED_MODELS_NAMES_KEY = "GameAnalytics.FINISHED_MODELS_NAMES_KEY";

    /// <summary>
    /// Set to true at the end of the handler subscriptions in OnPluginsInitialized; LogToFabric,
    /// LogToAppsFlyer and OnApplicationPause do nothing while it is false.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Firebase events held back until the SDK reports ready, keyed by event name, so only the
    /// first pending occurrence of each name is kept and the rest are not stored.
    /// </summary>
    private Dictionary<string, Parameter[]> _firebaseCachedEvents;
    /// <summary>
    /// Firebase user properties held back until the SDK is ready; as with events, a later value for
    /// a name that is already pending is not stored.
    /// </summary>
    private Dictionary<string, string> _firebaseCachedUserProperties;
    
    void Awake()
    {
        // Keeps this object alive across scene loads, so the subscriptions and caches last for the
        // whole app session.
        DontDestroyOnLoad(gameObject);
        // The caches are created in Awake so they exist before any subscribed handler can call
        // LogToFirebase or SetFirebaseUserProperty.
        _firebaseCachedEvents = new Dictionary<string, Parameter[]>();
        _firebaseCachedUserProperties = new Dictionary<string, string>();
    }

    void Start()
    {
        StartCoroutine(OnPluginsInitialized());
    }

    public void OnApplicationPause(bool pause)
    {
        // Only a resume (pause == false) counts as an app open for retention; before the startup
        // coroutine finishes, OnPluginsInitialized will log retention itself.
        if (_initialized && !pause) // app resumed
        {
            LogRetention();
        }
    }

    IEnumerator OnPluginsInitialized()
    {
        // Waits one frame before subscribing to the static events below.
        yield return null;
        VoxelPainterIAPs.OnSubscriptionBoughtEvt += OnSubscriptionBought;
        VoxelPainterIAPs.OnSubscriptionCheckoutInitEvt += OnSubscriptionCheckoutInitEvt;
        VoxelPainterIAPs.OnPurchaseFail += OnPurchaseFail;
        VoxelPainterIAPs.OnRestoreFail += OnRestoreFail;
        VoxelPaintingImage.OnNewViewEvt += OnNewPaintingView;
        UI.OnNewViewEvt += OnUINewView;
        PremiumModelUnlocker.OnModelUnlocked += OnFreeDailyImageUnlocked;
        CalendarImageEntry.OnCalendarImageUnlockedEvent += OnCalendarImageUnlocked;
        Adverts.OnInterstitialRequestEvent += OnInterstitialRequest;
        Adverts.OnInterstitialLoadedEvent += OnInterstitialLoaded;
        Adverts.OnInterstitialClickedEvent += OnInterstitialClicked;
        Adverts.OnInterstitialFailedEvent += OnInterstitialFailed;
        Adverts.OnInterstitialOpenedEvent += OnInterstitialOpened;
        Adverts.OnInterstitialFinishedEvent += OnInterstitialFinished;
        Adverts.OnRewardedRequestEvent += OnRewardedRequest;
        Adverts.OnRewardedLoadedEvent += OnRewardedLoaded;
        Adverts.OnRewardedClickedEvent += OnRewardedClicked;
        Adverts.OnRewardedFailedEvent += OnRewardedFailed;
        AdController.OnRewardedOpenedEvent += OnRewardedOpened;
        AdController.OnRewardedCompleted += OnRewardedCompleted;
        BucketFill.OnBucketUsedEvt += OnUsedBucket;
        ModelForAdsPopup.OnRewardedUnlockedModelEvt += OnRewardedModelUnlocked;
        UI.OnShopScreenViewEvt += LogShopScreenOpened;
        UI.OnMainScreenViewEvt += LogAppOpened;
        ReplayManager.OnVideoShared += OnImageShared;
        ReplayManager.OnModelColoredEvt += OnModelFinished;
        FirebaseRemoteConfig.OnConfigActivatedImmadiately += OnFirebaseConfigActivatedImmediately;
        FirebaseRemoteConfig.OnConfigActivatedAtNextRun += OnFirebaseConfigActivatedAtNextRun;
        VoxelColorController.OnSessionFirstVoxelColored += OnModelStarted;

        // Must be set before the three calls below, because LogAppStart's Fabric call and
        // LogRetention's Fabric and AppsFlyer calls return early while `_initialized` is false.
        _initialized = true;
        
        LogAppStart();
        SetAppsFlyerIDToFirebase();
        LogRetention();
    }
    
    private const string RETENTION_LAST_DATE_KEY = "GameAnalytics.RetentionLastDate";
    private const string RETENTION_DAY_KEY = "GameAnalytics.RetentionDay";
    /// <summary>
    /// Logs "day_N_opened" once per distinct calendar day on which the app is opened, where N
    /// counts opening days rather than days since install. Example: first launch only stores the
    /// date; the next day N becomes 2 and "day_2_opened" goes to all three backends; a later day
    /// gives "day_3_opened", and so on up to N = 14.
    /// </summary>
    private void LogRetention()
    {
        var today = DateTime.Now;
        // The date is stored as day-month-year text, so it is parsed back below with the fr-FR
        // culture, whose short date order is day first.
        var todayDate = today.ToString("dd-MM-yyyy");
        var lastSavedDate = PlayerPrefs.GetString(RETENTION_LAST_DATE_KEY, string.Empty);
        // Same date string means this day was already handled, which makes repeated resumes on one
        // day a no-op.
        if (todayDate == lastSavedDate)
        {
            return; // already logged
        }
        
        if (lastSavedDate == string.Empty) // first time
        {
            PlayerPrefs.SetString(RETENTION_LAST_DATE_KEY, todayDate);
            return;
        }
        
        var success = DateTime.TryParse(lastSavedDate, new System.Globalization.CultureInfo("fr-FR", false), 
            System.Globalization.DateTimeStyles.AssumeLocal, out var lastSavedDateValue);
        // `today` carries the current time while the parsed value is midnight of the saved day, so
        // any later day compares greater.
        if (today > lastSavedDateValue)
        {
            // The date is saved before the cap check, so days after the cap still update it and
            // are not retried.
            PlayerPrefs.SetString(RETENTION_LAST_DATE_KEY, todayDate);
            int retention = PlayerPrefs.GetInt(RETENTION_DAY_KEY, 1);
            retention++;
            // Once the count would pass 14, the stored day stays at 14 and nothing more is logged;
            // each later day recomputes 15 and returns here.
            if (retention > 14)
            {
                return;
            }
            var eventName = $"day_{retention}_opened";
            PlayerPrefs.SetInt(RETENTION_DAY_KEY, retention);
            LogToFirebase(eventName);
            LogToFabric(eventName);
            LogToAppsFlyer(eventName);
        }
    }

    private void LogAppStart()
    {
        var appStartEvent = "AppStart";
        LogToFabric(appStartEvent);
        LogToFirebase(appStartEvent);
    }
    
    /// <summary>
    /// Logs only the first main-screen view of the session: the handler removes itself from the
    /// event after logging.
    /// </summary>
    private void LogAppOpened()
    {
        LogToFabric("AppOpened");
        UI.OnMainScreenViewEvt -= LogAppOpened;
    }

    /// <summary>
    /// `isBought` picks between two screen events: "ShowInfoScreen" when true, "ShowTrialScreen"
    /// when false.
    /// </summary>
    private void LogShopScreenOpened(bool isBought)
    {
        LogToFirebase(isBought ? "ShowInfoScreen" : "ShowTrialScreen");
    }

    #region AppsFlyer

    /// <summary>
    /// Sends an event to AppsFlyer with string parameters; a null map is replaced with an empty
    /// one, and entries with null values are removed from the caller's dictionary before sending.
    /// </summary>
    private void LogToAppsFlyer(string eventName, Dictionary<string, string> customParams = null)
    {
        if (!_initialized)
        {
            return;
        }
        
        if (customParams == null)
        {
            customParams = new Dictionary<string, string>();
        }

        // The loop walks a copy of the entries because removing keys from a Dictionary while
        // enumerating it directly would throw.
        foreach (var param in new List<KeyValuePair<string, string>>(customParams))
        {
            if (param.Value == null)
            {
                customParams.Remove(param.Key);
            }
        }
        
        AppsFlyer.trackRichEvent(eventName, customParams);
    }

    #endregion

    #region Firebase

    /// <summary>
    /// Logs a Firebase event, or parks it in `_firebaseCachedEvents` if the SDK is not ready yet.
    /// Unlike the other backends, it does not check `_initialized`.
    /// </summary>
    private void LogToFirebase(string eventName, Parameter[] customParams = null)
    {
        if (!FirebaseStartup.IsFirebaseInitialized())
        {
            // Only the first pending event per name is cached; a second "InterstitialRequest"
            // before init, for example, is not stored.
            if (!_firebaseCachedEvents.ContainsKey(eventName))
            {
                _firebaseCachedEvents.Add(eventName, customParams);
                // Removing the handler before adding it keeps exactly one OnFirebaseInitialized
                // subscription, however many events get cached.
                FirebaseStartup.OnInitialized -= OnFirebaseInitialized;
                FirebaseStartup.OnInitialized += OnFirebaseInitialized;
            }
            return;
        }
        
        if (customParams == null)
        {
            // Events without parameters go through the parameterless overload.
            FirebaseAnalytics.LogEvent(eventName);
            return;
        }
        
        List<Parameter> paramsList = new List<Parameter>(customParams);
        bool somethingRemoved = false;
        for (int i = paramsList.Count - 1; i > -1; i--)
        {
            if (paramsList[i] == null)
            {
                paramsList.RemoveAt(i);
            }
        }
        if (somethingRemoved)
        {
            customParams = paramsList.ToArray();
        }

        FirebaseAnalytics.LogEvent(eventName, customParams);
    }

    /// <summary>
    /// Replays every cached event and user property through the normal logging paths, then replaces
    /// both caches with empty ones and unsubscribes. The unsubscribe means a later cache call has
    /// to subscribe again.
    /// </summary>
    private void OnFirebaseInitialized()
    {
        foreach (var keyValue in _firebaseCachedEvents)
        {
            LogToFirebase(keyValue.Key, keyValue.Value);
        }
        foreach (var keyValue in _firebaseCachedUserProperties)
        {
            SetFirebaseUserProperty(keyValue.Key, keyValue.Value);
        }
        _firebaseCachedEvents = new Dictionary<string, Parameter[]>();
        _firebaseCachedUserProperties = new Dictionary<string, string>();
        FirebaseStartup.OnInitialized -= OnFirebaseInitialized;
    }

    #endregion
    
    #region Fabric Answers

    /// <summary>
    /// Sends a custom event to Fabric Answers. Calls made before `_initialized` is set are dropped,
    /// not cached. Null-valued entries are removed from the caller's dictionary, iterating over a
    /// copy, while a null map is passed through unchanged.
    /// </summary>
    private void LogToFabric(string eventName, Dictionary<string, object> customParams = null)
    {
        if (!_initialized)
        {
            return;
        }
        
        if (customParams != null)
        {
            foreach (var param in new List<KeyValuePair<string, object>>(customParams))
            {
                if (param.Value == null)
                {
                    customParams.Remove(param.Key);
                }
            }
        }
        
        Answers.LogCustom(eventName, customParams);
    }

    #endregion
    
    /// <summary>
    /// Copies the AppsFlyer ID into a Firebase user property once per install. The
    /// "appsFlyerIdPrefsKey" flag is set only when an ID is available, so an empty ID lets the next
    /// launch try again.
    /// </summary>
    private void SetAppsFlyerIDToFirebase()
    {
        string appsFlyerID = AppsFlyer.getAppsFlyerId();
        if (!string.IsNullOrEmpty(appsFlyerID))
        {
            if (PlayerPrefs.GetInt("appsFlyerIdPrefsKey", -1) < 0)
            {
                PlayerPrefs.SetInt("appsFlyerIdPrefsKey", 1);
                SetFirebaseUserProperty("appsflyerID", appsFlyerID);
            }
        }
    }

    /// <summary>
    /// Reads a stored name list; a missing or empty value gives an empty list, and
    /// RemoveEmptyEntries drops blank segments such as those in "a;;b".
    /// </summary>
    private List<string> GetNamesList(string key)
    {
        string raw = PlayerPrefs.GetString(key, string.Empty);
        if (raw == string.Empty)
        {
            return new List<string>();
        }
        var splitArray = raw.Split(new string[] {LIST_SEPARATOR}, StringSplitOptions.RemoveEmptyEntries);
        return (new List<string>(splitArray));
    }

    /// <summary>
    /// Writes the list back as one separator-joined string, overwriting the previous value.
    /// </summary>
    private void SaveNamesList(string key, List<string> list)
    {
        string raw = string.Join(LIST_SEPARATOR, list.ToArray());
        PlayerPrefs.SetString(key, raw);
    }

    /// <summary>
    /// Counts a model name once per install: the first time a name is seen, it is appended to the
    /// stored list, the tally is incremented and the new tally is sent as a Firebase user property.
    /// Example: a third distinct image sets the property to "3". Returns true only on that first
    /// registration, and false for a name already in the list.
    /// </summary>
    private bool SetFirebaseUserPropertyOnce(string property, string nameToBeRegistered, string countKey, string alreadyCountedKey)
    {
        var alreadyCountedNamesList = GetNamesList(alreadyCountedKey);
        if (!alreadyCountedNamesList.Contains(nameToBeRegistered))
        {
            alreadyCountedNamesList.Add(nameToBeRegistered);
            SaveNamesList(alreadyCountedKey, alreadyCountedNamesList);
            int count = PlayerPrefs.GetInt(countKey, 0) + 1;
            PlayerPrefs.SetInt(countKey, count);
            SetFirebaseUserProperty(property, count.ToString());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets a Firebase user property, or caches it by name until the SDK is ready, using the same
    /// single-subscription pattern as LogToFirebase.
    /// </summary>
    private void SetFirebaseUserProperty(string name, string property)
    {
        if (!FirebaseStartup.IsFirebaseInitialized())
        {
            if (!_firebaseCachedUserProperties.ContainsKey(name))
            {
                _firebaseCachedUserProperties.Add(name, property);
                FirebaseStartup.OnInitialized -= OnFirebaseInitialized;
                FirebaseStartup.OnInitialized += OnFirebaseInitialized;
            }
            return;
        }
        FirebaseAnalytics.SetUserProperty(name, property);
    }

    /// <summary>
    /// Reports a completed subscription purchase to all three backends. A null product is ignored.
    /// </summary>
    private void OnSubscriptionBought(PurchaseProduct product, IAPTransactionData transactionData, string shopOpenedSource, string shopOpenedModel = null)
    {
        if (product == null)
        {
            return;
        }
        
        string platform = "unknown";
        string orderID = "unknown";
        platform = "ANDROID";
        // The order ID is reduced to an MD5 hash written as uppercase hex, two characters per
        // byte, so the 16-byte hash becomes a 32-character string. That hash, not the raw ID, is
        // sent to Firebase.
        MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
        if (md5Provider != null)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(transactionData.orderID); 
            byte[] hash = md5Provider.ComputeHash(bytes); 
            StringBuilder stringBuilder = new StringBuilder(); 
            for (int i = 0; i < hash.Length; i++) 
            { 
                stringBuilder.Append(hash[i].ToString("X2")); 
            } 
            orderID = stringBuilder.ToString();
        }

        // Fabric gets the shop source and model, with "none" standing in for a null model.
        var customParams = new Dictionary<string, object>
        {
            {"source", shopOpenedSource},
            {"model", shopOpenedModel ?? "none"}
        };
        // Logged to Fabric as a successful purchase of type "subscription" with the product's
        // price and currency.
        Answers.LogPurchase((decimal)product.Price.Value, product.Price.CurrencyCode, true, product.DisplayName, "subscription", product.productID, customParams);
        // AppsFlyer receives only the trial-start event name, with no purchase details.
        LogToAppsFlyer("af_start_trial");
        Parameter[] purchaseEventFirebaseParams = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterValue, (double)product.Price.Value),
            new Parameter(FirebaseAnalytics.ParameterCurrency, product.Price.CurrencyCode),
            new Parameter(FirebaseAnalytics.ParameterQuantity, 1),
            new Parameter(FirebaseAnalytics.ParameterItemId, product.productID),
            new Parameter(FirebaseAnalytics.ParameterItemCategory, shopOpenedSource),
            new Parameter(FirebaseAnalytics.ParameterItemVariant, shopOpenedModel ?? "none"),
            new Parameter("platform", platform),
            new Parameter("orderID", orderID)
        };
        LogToFirebase("SubscriptionPurchase", purchaseEventFirebaseParams);
    }

    /// <summary>
    /// Reports the start of a subscription checkout to all three backends with the same product,
    /// source and model data. A null product is ignored.
    /// </summary>
    private void OnSubscriptionCheckoutInitEvt(PurchaseProduct product, string shopOpenedSource, string shopOpenedModel = null)
    {
        if (product == null)
        {
            return;
        }
        var customParams = new Dictionary<string, object>
        {
            {"itemId", product.productID},
            {"source", shopOpenedSource},
            {"model", shopOpenedModel ?? "none"}
        };
        Answers.LogStartCheckout((decimal)product.Price.Value, product.Price.CurrencyCode, 1, customParams);
        // AppsFlyer parameters are all strings, so price and quantity are converted to text here.
        Dictionary<string, string> purchaseInitAppsFlyerParams = new Dictionary<string, string>
        {
            {"af_price", product.Price.Value.ToString()},
            {"af_currency", product.Price.CurrencyCode},
            {"af_quantity", "1"},
            {"af_content_id", product.productID},
            {"af_content_type", "subscription"}
        };
        LogToAppsFlyer("af_initiated_checkout", purchaseInitAppsFlyerParams);
        
        Parameter[] evtInitParams = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterValue, (double)product.Price.Value),
            new Parameter(FirebaseAnalytics.ParameterCurrency, product.Price.CurrencyCode),
            new Parameter(FirebaseAnalytics.ParameterQuantity, 1),
            new Parameter(FirebaseAnalytics.ParameterItemId, product.productID),
            new Parameter(FirebaseAnalytics.ParameterItemCategory, shopOpenedSource),
            new Parameter(FirebaseAnalytics.ParameterItemVariant, shopOpenedModel ?? "none")
        };
        // Uses Firebase's predefined begin-checkout event name rather than a custom one.
        LogToFirebase(FirebaseAnalytics.EventBeginCheckout, evtInitParams);
    }

    /// <summary>
    /// Turns a purchase failure reason into a fixed Fabric event name. Matching is exact, including
    /// case, punctuation and the trailing space in one of the cases. Any reason that matches no
    /// case, null included, stays "PurchaseFail_NotDefined".
    /// </summary>
    private void OnPurchaseFail(string productID, string reason, IAPTransactionData transactionData)
    {
        string phrase = "PurchaseFail_NotDefined";
        switch (reason)
        {
            case "Another purchse pending.":
                phrase = "PurchaseFail_AnotherPurchasePending";
                break;
            case "Payment declined.":
                phrase = "PurchaseFail_PaymentDeclined";
                break;
            case "Product not available for purchase.":
                phrase = "PurchaseFail_ProductNotAvailable";
                break;
            case "Purchasing not available, check your security settings":
                phrase = "PurchaseFail_PurchaseUnavailable";
                break;
            case "Purchase has been canceled by the user.":
                phrase = "PurchaseFail_UserCanceled";
                break;
            case "Iap verification failed.":
                phrase = "PurchaseFail_IAPVerificationError";
                break;
            case "Iap server verification failed. ":
                phrase = "PurchaseFail_IAPServerVerificationError";
                break;
            case "Purchase failed due to unknown reason":
                phrase = "PurchaseFail_Unknown";
                break;
            case "Purchase failed. Reason unknown.":
                phrase = "PurchaseFail_NotHandled";
                break;
            case "No internet connection":
                phrase = "PurchaseFail_NoInternet";
                break;
            case "Can't purchase any products. IAPs not initialized.":
                phrase = "PurchaseFail_IAPsUninitialized";
                break;
            case "Sorry, In App Purchases failed to initialize":
                phrase = "PurchaseFail_IAPsNotAvailable";
                break;
            case "Sorry, we can't connect to the store. check your internet connection":
                phrase = "PurchaseFail_NotInitialized";
                break;
            case "Another purchase hasn't finished yet":
                phrase = "PurchaseFail_AnotherPurchaseInProgress";
                break;
            case "Invalid product info":
                phrase = "PurchaseFail_NoProduct";
                break;
            case "Invalid product ID - empty or null":
                phrase = "PurchaseFail_InvalidProductID";
                break;
        }
        
        LogToFabric(phrase);
    }

    /// <summary>
    /// Same mapping idea as OnPurchaseFail, for restore failures: only two reasons are recognised,
    /// and everything else logs "RestoreFail_NotDefined".
    /// </summary>
    private void OnRestoreFail(string reason)
    {
        string phrase = "RestoreFail_NotDefined";
        switch (reason)
        {
            case "Sorry, In App Purchases failed to initialize":
                phrase = "RestoreFail_IAPsNotAvailable";
                break;
            case "Sorry, we can't connect to the store. check your internet connection":
                phrase = "RestoreFail_NotInitialized";
                break;
        }
        
        LogToFabric(phrase);
    }

    /// <summary>
    /// Passes the view name to Firebase as both screen name and screen class. This call goes
    /// straight to the SDK and skips the cache used by LogToFirebase.
    /// </summary>
    private void OnUINewView(string viewName)
    {
        FirebaseAnalytics.SetCurrentScreen(viewName, viewName);
    }
    
    /// <summary>
    /// For painting views the image ID serves as the Firebase screen name, and the view is also
    /// reported as content viewed.
    /// </summary>
    private void OnNewPaintingView(string modelCategory, string imageID)
    {
        FirebaseAnalytics.SetCurrentScreen(imageID, imageID);
        SetContentView(imageID, modelCategory);
    }
    
    /// <summary>
    /// Sends the same id and category to all three backends as a content view, using each backend's
    /// own key names.
    /// </summary>
    private void SetContentView(string id, string category)
    {
        Answers.LogContentView(id, category);
        string appsFlyerEvent = "af_content_view";
        Dictionary<string, string> appsFlyerParams = new Dictionary<string, string>
        {
            {"af_content_id", id},
            {"af_content_type", category}
        };
        LogToAppsFlyer(appsFlyerEvent, appsFlyerParams);
        Parameter[] firebaseParams = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterItemCategory, category), 
            new Parameter(FirebaseAnalytics.ParameterItemId, id)
        };
        LogToFirebase(FirebaseAnalytics.EventSelectContent, firebaseParams);
    }
    
    private void OnImageShared(string imageID, string modelCategory)
    {
        // Missing IDs and categories become "notset" before anything is sent. As a result, all
        // shares without an ID count as one model in the shared-models tally.
        if (string.IsNullOrEmpty(imageID))
        {
            imageID = "notset";
        }

        if (string.IsNullOrEmpty(modelCategory))
        {
            modelCategory = "notset";
        }
        
        // The share method is not known at this point, so Fabric receives "undefined".
        Answers.LogShare("undefined", imageID, modelCategory);
        
        Dictionary<string, string> appsFlyerParams = new Dictionary<string, string>
        {
            {"af_content_id", imageID},
            {"af_content_type", modelCategory}
        };
        LogToAppsFlyer("af_share", appsFlyerParams);
        
        Parameter[] firebaseParams = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterItemId, imageID), 
            new Parameter(FirebaseAnalytics.ParameterItemCategory, modelCategory)
        };
        LogToFirebase(FirebaseAnalytics.EventShare, firebaseParams);
        // Every share is logged as an event, but the "modelsShared" property only grows the first
        // time a given image ID is shared.
        SetFirebaseUserPropertyOnce("modelsShared", imageID, SHARES_COUNT_KEY, SHARED_MODELS_NAMES_KEY);
    }
    
    /// <summary>
    /// Fired on the first voxel colored in a session. Because names are remembered across sessions,
    /// restarting the same image in a later session does not raise "modelsStarted".
    /// </summary>
    private void OnModelStarted(string imageID)
    {
        SetFirebaseUserPropertyOnce("modelsStarted", imageID, MODELS_STARTED_COUNT_KEY, STARTED_MODELS_NAMES_KEY);
    }
    
    private void OnModelFinished(string imageID, string modelCategory)
    {
        // The completion events below are sent only on the first completion of an image per
        // install; a repeat finish only re-checks the stored list.
        bool finishedModelFirstTime = SetFirebaseUserPropertyOnce("modelsColored", imageID, MODELS_FINISHED_COUNT_KEY,
            FINISHED_MODELS_NAMES_KEY);
        if (finishedModelFirstTime)
        {
            string fabricEventName = "VoxelModelColored";
            var customParams = new Dictionary<string, object>
            {
                { "itemName", imageID },
                { "itemCategory", modelCategory }
            };
            LogToFabric(fabricEventName, customParams);
            string appsFlyerEventName = "VoxelModelColored";
            var customAppsFlyerParams = new Dictionary<string, string>
            {
                { "af_content_id", imageID },
                { "af_content_type", modelCategory }
            };
            LogToAppsFlyer(appsFlyerEventName, customAppsFlyerParams);
            Parameter[] firebaseParams = new Parameter[]
            {
                new Parameter(FirebaseAnalytics.ParameterItemId, imageID),
                new Parameter(FirebaseAnalytics.ParameterItemCategory, modelCategory)
            };
            LogToFirebase("VoxelModelColored", firebaseParams);
        }
    }

    /// <summary>
    /// Both remote-config handlers send a fixed event name to Firebase and Fabric only, not
    /// AppsFlyer.
    /// </summary>
    private void OnFirebaseConfigActivatedAtNextRun()
    {
        var configActivatedAtNextRunEvt = "RemoteConfigActivatedAtNextRun";
        LogToFirebase(configActivatedAtNextRunEvt);
        LogToFabric(configActivatedAtNextRunEvt);
    }

    private void OnFirebaseConfigActivatedImmediately()
    {
        var configActivatedImmediatelyEvt = "RemoteConfigActivatedImmediately";
        LogToFirebase(configActivatedImmediatelyEvt);
        LogToFabric(configActivatedImmediatelyEvt);
    }

    /// <summary>
    /// Generic ad-display event for AppsFlyer, sent after the interstitial- or rewarded-specific
    /// display event.
    /// </summary>
    public void OnAdStarted()
    {
        LogToAppsFlyer("af_ad_display", new Dictionary<string, string>());
    }
    
    /// <summary>
    /// The interstitial and rewarded request, load, click and finish handlers each forward a fixed
    /// event name to Firebase and Fabric with no parameters.
    /// </summary>
    private void OnInterstitialRequest()
    {
        var evt = "InterstitialRequest";
        LogToFirebase(evt);
        LogToFabric(evt);
    }
    
    private void OnInterstitialLoaded()
    {
        var evt = "InterstitialLoaded";
        LogToFirebase(evt);
        LogToFabric(evt);
    }
    private void OnInterstitialClicked()
    {
        var evt = "InterstitialClicked";
        LogToFirebase(evt);
        LogToFabric(evt);
    }
    /// <summary>
    /// The error text goes to Firebase as the value parameter and to Fabric under "errorMessage". A
    /// null message is removed from the Fabric parameters by LogToFabric.
    /// </summary>
    private void OnInterstitialFailed(string errorMessage)
    {
        var evt = "InterstitialFailed";
        LogToFirebase(evt, new Parameter[] {
            new Parameter(FirebaseAnalytics.ParameterValue, errorMessage)
        });
        LogToFabric(evt, new Dictionary<string, object>() {
            {"errorMessage", errorMessage}
        });
    }
    private void OnInterstitialOpened()
    {
        var evt = "InterstitialOpened";
        LogToFirebase(evt);
        LogToFabric(evt);
        // Opening is the one interstitial stage that also reaches AppsFlyer, as the specific
        // display event followed by the generic one.
        LogToAppsFlyer("af_ad_display_interstitial");
        OnAdStarted();
    }
    private void OnInterstitialFinished()
    {
        var evt = "InterstitialFinished";
        LogToFirebase(evt);
        LogToFabric(evt);
    }
    private void OnRewardedRequest()
    {
        var evt = "RewardedRequest";
        LogToFirebase(evt);
        LogToFabric(evt);
    }   
    private void OnRewardedLoaded()
    {
        var evt = "RewardedLoaded";
        LogToFirebase(evt);
        LogToFabric(evt);
    }   
    private void OnRewardedClicked()
    {
        var evt = "RewardedClicked";
        LogToFirebase(evt);
        LogToFabric(evt);
    }   
    private void OnRewardedFailed(string errorMessage)
    {
        var evt = "RewardedFailed";
        Parameter[] paramsList = new Parameter[] {
            new Parameter(FirebaseAnalytics.ParameterValue, errorMessage)
        };
        LogToFirebase(evt, paramsList);
        LogToFabric(evt, new Dictionary<string, object>()
        {
            {"errorMessage", errorMessage}
        });
    }
    /// <summary>
    /// Subscribed on AdController rather than Adverts. Tags the event with the reward reason: the
    /// item-variant parameter for Firebase and "reason" for Fabric.
    /// </summary>
    private void OnRewardedOpened(UI.RewardType rewardType)
    {
        var rewardTypeStr = GetRewardTypeParameterName(rewardType);
        var evt = "RewardedOpened";
        LogToFirebase(evt, new Parameter[] {
            new Parameter(FirebaseAnalytics.ParameterItemVariant, rewardTypeStr)
        });
        LogToFabric(evt, new Dictionary<string, object>()
        {
            {"reason", rewardTypeStr}
        });
        LogToAppsFlyer("af_ad_display_rewarded");
        OnAdStarted();
    }
    /// <summary>
    /// Public as well as subscribed to AdController.OnRewardedCompleted. Each call logs one
    /// completion with its reward reason to Firebase and Fabric.
    /// </summary>
    public void OnRewardedCompleted(UI.RewardType rewardType)
    {
        var rewardTypeStr = GetRewardTypeParameterName(rewardType);
        var evt = "RewardedCompleted";
        var paramsList = new Parameter[] {
            new Parameter(FirebaseAnalytics.ParameterItemVariant, rewardTypeStr)
        };
        LogToFirebase(evt, paramsList);
        LogToFabric(evt, new Dictionary<string, object>()
        {
            {"reason", rewardTypeStr}
        });
    }
    /// <summary>
    /// Unlocking a model through a rewarded ad is logged to Fabric and Firebase only; Fabric uses
    /// snake_case keys that mirror Firebase's item parameters.
    /// </summary>
    private void OnRewardedModelUnlocked(string imageID, string modelCategory)
    {
        var evt = "ModelUnlocked";
        LogToFabric(evt, new Dictionary<string, object>()
        {
            { "item_id", imageID },
            { "item_category", modelCategory }
        });
        var paramsList = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterItemId, imageID),
            new Parameter(FirebaseAnalytics.ParameterItemCategory, modelCategory),
        };
        LogToFirebase(evt, paramsList);
    }
    /// <summary>
    /// Bucket use is logged with the same key layout as a rewarded model unlock.
    /// </summary>
    private void OnUsedBucket(string imageID, string modelCategory)
    {
        var evt = "BucketUsed";
        LogToFabric(evt, new Dictionary<string, object>()
        {
            { "item_id", imageID },
            { "item_category", modelCategory }
        });
        var paramsList = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterItemId, imageID),
            new Parameter(FirebaseAnalytics.ParameterItemCategory, modelCategory),
        };
        LogToFirebase(evt, paramsList);
    }
    /// <summary>
    /// Triggered by PremiumModelUnlocker's unlock event and logged as "FreeDailyImage" with only
    /// the image ID.
    /// </summary>
    private void OnFreeDailyImageUnlocked(string imageID)
    {
        var evt = "FreeDailyImage";
        LogToFabric(evt, new Dictionary<string, object>()
        {
            { "item_id", imageID }
        });
        var paramsList = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterItemId, imageID)
        };
        LogToFirebase(evt, paramsList);
    }
    /// <summary>
    /// Calendar unlocks carry only the image ID, like the daily free image.
    /// </summary>
    private void OnCalendarImageUnlocked(string imageID)
    {
        var evt = "CalendarImage";
        LogToFabric(evt, new Dictionary<string, object>()
        {
            { "item_id", imageID }
        });
        var paramsList = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterItemId, imageID)
        };
        LogToFirebase(evt, paramsList);
    }

    /// <summary>
    /// Maps a reward type to the label sent with rewarded-ad events. Model unlocks become
    /// "content_unlock", and both None and any unlisted value become "unspecified".
    /// </summary>
    private string GetRewardTypeParameterName(UI.RewardType type)
    {
        switch (type)
        {
            case UI.RewardType.None:
                return "unspecified";
            case UI.RewardType.Model:
                return "content_unlock";
            case UI.RewardType.Bucket:
                return "bucket";
            case UI.RewardType.DailyPremium:
                return "daily_premium";
            case UI.RewardType.Calendar:
                return "calendar";
            default:
                return "unspecified";
        }
    }
}

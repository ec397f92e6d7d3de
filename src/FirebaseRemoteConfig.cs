/*
 * Registers default Remote Config values, fetches newer ones in the background and decides when
 * they take effect. If a fetch completes before the splash loading finishes, its values are
 * activated at once. Otherwise a PlayerPrefs flag is set, and the next run's Initialize activates
 * them before fetching again, then raises the next-run event one frame later. After each fetch
 * completes, this unit reports to the splash loader and logs every default key's current value.
 * RemoteConfigVariables holds the key names and the known values other code compares them with.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Firebase.RemoteConfig;
using UnityEngine;

/// <summary>
/// The key strings must match the parameter names defined in Remote Config, or reads fall back to
/// the defaults below.
/// </summary>
public class RemoteConfigVariables
{
    // Properties
    public const string PROPERTY_SHOWTRIAL_ONSTART = "show_trial_on_start";
    public const string PROPERTY_SUBSCRIPTION_SCREEN = "subscription_screen";
    public const string PROPERTY_FIRST_SUBSCRIPTION_START_SCREEN = "first_start_screen";

    public const string PROPERTY_SHOW_PRICE_TRIAL = "show_price_on_trial";
    public const string PROPERTY_SHOW_AD_EXIT_SUB = "subscription_screen_show_ads";

    public const string PROPERTY_SHOW_AD_PLACEMENT = "ad_placement";
    public const string PROPERTY_START_ADS_AFTER_COUNT = "start_ads_after";      //minimum of images i must finish before first interstitial ad is shown (eg. value 3 means after my 4th results in interstitials being shown)

    public const string PROPERTY_START_RATE_AFTER_COUNT = "start_rate_after";       //in which app launch does the rate should be shown

    public const string PROPERTY_SUBSCRIPTION_CLOSE_VARIANT = "subscription_close_variant";
    public const string PROPERTY_SUBSCRIPTION_CLOSE_ON_CANCEL = "subscription_close_on_cancel";

    public const string PROPERTY_INTERSTITIAL_INTERVAL = "interstitial_interval";
    public const string PROPERTY_INTERSTITIAL_START_TIME = "interstitial_start_time";

    public const string PROPERTY_SUBSCRIPTION_ID = "subscription_id";

    public const string PROPERTY_BUCKET_USE_COUNT = "bucket_use_count";

    public const string PROPERTY_CATEGORIES_UI_VERSION = "ui_version";

    public const string PROPERTY_CATEGORIES_UI_STICKY_BANNERS = "ui_banners_sticky";

    public const string PROPERTY_TEST_PARAMETER = "test_parameter";

    // Values

    public const string VARIABLE_AD_PLACEMENT_ONENTER = "model_enter";
    public const string VARIABLE_AD_PLACEMENT_ONEXIT = "model_exit";
    public const string VARIABLE_AD_PLACEMENT_TIME = "time";

    public const float VARIABLE_AD_PLACEMENT_INTERVAL_VALUE = 120f;
    public const float VARIABLE_AD_PLACEMENT_START_TIME_VALUE = 30f;

    public const string VARIABLE_SUB_CLOSE_VARIANT_CONTINUE = "continue";
    public const string VARIABLE_SUB_CLOSE_VARIANT_CLOSE1 = "close1";
    public const string VARIABLE_SUB_CLOSE_VARIANT_CLOSE2 = "close2";
    public const string VARIABLE_SUB_CLOSE_VARIANT_CLOSE3 = "close3";
    public const string VARIABLE_SUB_CLOSE_VARIANT_CLOSE4 = "close4";
    public const string VARIABLE_SUB_CLOSE_VARIANT_SKIP = "skip";
    public const string VARIABLE_SUB_CLOSE_VARIANT_TIMED = "timed";

    public const string VARIABLE_SUB_SCREEN_VARIANT_BRUSH = "brush_white_purple";
    public const string VARIABLE_SUB_SCREEN_VARIANT_BRUSH_WHITE = "brush_white";
    public const string VARIABLE_SUB_SCREEN_VARIANT_WATERMELON_WHITE = "watermelon_white";
    public const string VARIABLE_SUB_SCREEN_VARIANT_PICTURES_WHITE = "pictures_white";
    public const string VARIABLE_SUB_SCREEN_VARIANT_BRUSH_BLUE = "brush_blue";
    public const string VARIABLE_SUB_SCREEN_VARIANT_WHITE_IDYLLA = "white_idylla";
    public const string VARIABLE_SUB_SCREEN_VARIANT_COLOR_IDYLLA = "color_idylla";

    public const string VARIABLE_SUB_SCREEN_BUTTON_COLOR = "button_color";
    public const string VARIABLE_SUB_SCREEN_BUTTON_TEXT_COLOR = "button_text_color";
    public const string VARIABLE_SUB_SCREEN_BUTTON_TEXT_STRING = "button_text";

    public const string VARIABLE_CATEGORIES_UI_VERSION_SHOW_CATEGORIES = "categories";
    public const string VARIABLE_CATEGORIES_UI_VERSION_SHOW_SCROLL = "scroll";
}

public class FirebaseRemoteConfig : MonoBehaviour {
    
    /// <summary>
    /// PlayerPrefs flag: 1 means a fetch completed after loading and waits to be activated on the
    /// next start. -1, also the value when the key is missing, means nothing is pending.
    /// </summary>
    const string ACTIVATE_REMOTE_CONFIG_KEY = "ActivateRemoteConfig";
    private Dictionary<string, object> _configDefaults;
    /// <summary>
    /// Raised on the main thread when fetched values are activated during loading.
    /// </summary>
    public static event System.Action OnConfigActivatedImmadiately;
    /// <summary>
    /// Raised one frame after Initialize activates values fetched in an earlier run.
    /// </summary>
    public static event System.Action OnConfigActivatedAtNextRun;

    void Awake()
    {
        // Keeps the object across scene loads, so the pending fetch callback and the delayed event
        // still run after the splash scene is left.
        DontDestroyOnLoad(this);
    }

    public void Initialize()
    {
        // Defaults go in first, so GetConfigValue returns them for keys that have no fetched or
        // activated value yet.
        InitializeStandards();

        if(PlayerPrefs.GetInt(ACTIVATE_REMOTE_CONFIG_KEY, -1) > 0)
        {
            // Activation happens before this run's fetch starts, so this session uses the previous
            // run's values. Resetting the flag keeps them from being activated again on the
            // following start, unless FinishFetch sets it again.
            Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched();
            PlayerPrefs.SetInt(ACTIVATE_REMOTE_CONFIG_KEY, -1);
            StartCoroutine(DelayedConfigActivatedAtNextRunEvent());
        }

        FetchData();

    }

    IEnumerator DelayedConfigActivatedAtNextRunEvent()
    {

        // yield return null resumes on the next frame, so handlers that subscribe later in the
        // same frame still receive the event.
        yield return null;

        if(OnConfigActivatedAtNextRun != null)
        {
            OnConfigActivatedAtNextRun();
        }
    }

    public void InitializeStandards()
    {
        // The dictionary is rebuilt on every call, so calling again does not make Add throw on
        // duplicate keys.
        _configDefaults = new Dictionary<string, object>();

        _configDefaults.Add(RemoteConfigVariables.PROPERTY_SHOWTRIAL_ONSTART, "true");

        _configDefaults.Add(RemoteConfigVariables.PROPERTY_SUBSCRIPTION_SCREEN, RemoteConfigVariables.VARIABLE_SUB_SCREEN_VARIANT_BRUSH);
        _configDefaults.Add(RemoteConfigVariables.PROPERTY_FIRST_SUBSCRIPTION_START_SCREEN, RemoteConfigVariables.VARIABLE_SUB_SCREEN_VARIANT_BRUSH);
     
        _configDefaults.Add(RemoteConfigVariables.PROPERTY_SHOW_PRICE_TRIAL, "false");
        _configDefaults.Add(RemoteConfigVariables.PROPERTY_SHOW_AD_EXIT_SUB, "false");

        _configDefaults.Add(RemoteConfigVariables.PROPERTY_SHOW_AD_PLACEMENT, RemoteConfigVariables.VARIABLE_AD_PLACEMENT_ONENTER);
        _configDefaults.Add(RemoteConfigVariables.PROPERTY_START_ADS_AFTER_COUNT, 2);  

        _configDefaults.Add(RemoteConfigVariables.PROPERTY_START_RATE_AFTER_COUNT, 1);

        _configDefaults.Add(RemoteConfigVariables.PROPERTY_SUBSCRIPTION_CLOSE_VARIANT, RemoteConfigVariables.VARIABLE_SUB_CLOSE_VARIANT_CLOSE1);
        _configDefaults.Add(RemoteConfigVariables.PROPERTY_SUBSCRIPTION_CLOSE_ON_CANCEL, "true");

        _configDefaults.Add(RemoteConfigVariables.PROPERTY_INTERSTITIAL_INTERVAL, RemoteConfigVariables.VARIABLE_AD_PLACEMENT_INTERVAL_VALUE);
        _configDefaults.Add(RemoteConfigVariables.PROPERTY_INTERSTITIAL_START_TIME, RemoteConfigVariables.VARIABLE_AD_PLACEMENT_START_TIME_VALUE);

        _configDefaults.Add(RemoteConfigVariables.PROPERTY_BUCKET_USE_COUNT, 5);

        _configDefaults.Add(RemoteConfigVariables.PROPERTY_TEST_PARAMETER, "null");

        _configDefaults.Add(RemoteConfigVariables.PROPERTY_CATEGORIES_UI_STICKY_BANNERS, false);
        _configDefaults.Add(RemoteConfigVariables.PROPERTY_CATEGORIES_UI_VERSION, RemoteConfigVariables.VARIABLE_CATEGORIES_UI_VERSION_SHOW_SCROLL);


        // These VARIABLE_ names are registered as keys themselves, so callers read them as config
        // properties.
        _configDefaults.Add(RemoteConfigVariables.VARIABLE_SUB_SCREEN_BUTTON_COLOR, "#63C53FFF");
        _configDefaults.Add(RemoteConfigVariables.VARIABLE_SUB_SCREEN_BUTTON_TEXT_COLOR, "#FFFFFFFF");
        _configDefaults.Add(RemoteConfigVariables.VARIABLE_SUB_SCREEN_BUTTON_TEXT_STRING, "FREE TRIAL");

        // The default subscription ID is read from VoxelPainterIAPs at the moment the defaults are
        // set.
        _configDefaults.Add(RemoteConfigVariables.PROPERTY_SUBSCRIPTION_ID, VoxelPainterIAPs.SubscriptionID);
      

        // _configDefaults is kept after this call because LogAllProperties takes its key list from
        // it.
        Firebase.RemoteConfig.FirebaseRemoteConfig.SetDefaults(_configDefaults);
    }

    void SetDeveloper()
    {
        Firebase.RemoteConfig.FirebaseRemoteConfig.Settings = new ConfigSettings
        {
            IsDeveloperMode = true
        };        
    }

    /// <summary>
    /// Returns the active value for the key, or the registered default when nothing has been
    /// activated for it.
    /// </summary>
    public static ConfigValue GetConfigValue(string key)
    {
        return Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key);
    }

    public void DebugConfigValue()
    {
        ConfigValue value = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(RemoteConfigVariables.PROPERTY_SHOWTRIAL_ONSTART);
    }

    void FetchData()
    {
        // The continuation runs after the task ends, even when it faults or is cancelled, so
        // loading is reported either way. It may run off the main thread, so FinishFetch is
        // queued to the main thread.
        Firebase.RemoteConfig.FirebaseRemoteConfig.FetchAsync().ContinueWith(
            (ante) => {
                Loom.QueueOnMainThread(FinishFetch);
            });
    }

    void FinishFetch()
    {
        if (SplashLoader.IsAppLoadingFinished()) //the app was already loaded so use your fetched config values only on later run
        {
            // Values fetched now stay inactive for the rest of this run; the flag makes the next
            // Initialize activate them.
            PlayerPrefs.SetInt(ACTIVATE_REMOTE_CONFIG_KEY, 1);
            Debug.Log("REMOTE CONFIG - cached or default");

        }
        else//the app has not been loaded yet -> activate your fetched config immediately. this way you can use the fetched config values right away
        {
            Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched();
            PlayerPrefs.SetInt(ACTIVATE_REMOTE_CONFIG_KEY, -1);

            if (OnConfigActivatedImmadiately != null)
            {
                // Handlers run on the main thread, because FinishFetch is queued there by
                // FetchData.
                OnConfigActivatedImmadiately();
            }

            Debug.Log("REMOTE CONFIG - fresh from server or cached");


        }
        // Reported only after the check above, so this unit's own report cannot make the app count as loaded first.
        SplashLoader.ReportUnitInitialized(); //finish loading for remote config

        // Only keys that have a default are logged, so server parameters without a default never
        // appear.
        LogAllProperties();

    }

    void LogAllProperties()
    {
        StringBuilder logString = new StringBuilder();

        foreach (var property in _configDefaults)
        {
            AddToLogString(property.Key, logString);
        }
        Debug.Log(logString.ToString());
    }

    void AddToLogString(string propertyName, StringBuilder logString)
    {
        // Each key goes on its own line as "key: value", using the string form of the value, so
        // numbers and booleans print as text.
        logString.Append("\n");
        logString.Append(propertyName);
        logString.Append(": ");
        logString.Append(GetConfigValue(propertyName).StringValue);
    }
}

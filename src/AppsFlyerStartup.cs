/*
 * Configures the AppsFlyer SDK when this object starts: it sets the dev key, turns debug logging
 * off, sets the Android app ID, then initializes with the key and a callback object name.
 */
using UnityEngine;



public class AppsFlyerStartup : MonoBehaviour
{

    private string APP_ID_ANDROID = "YOUR_ANDROID_APP_ID";
    private string APP_ID_IOS = "NONE";
    private string APPSFLYER_KEY = "YOUR_APPSFLYER_DEV_KEY";

    // Mark: - Unity Callbacks

    private void Start ()
    {

        AppsFlyer.setAppsFlyerKey(APPSFLYER_KEY);
        AppsFlyer.setIsDebug (false);

        AppsFlyer.setAppID (APP_ID_ANDROID);
        AppsFlyer.init(APPSFLYER_KEY, "AppsFlyerTrackerCallbacks");

    }
}

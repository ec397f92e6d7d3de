/*
 * Starts Firebase when the scene runs and keeps its object across scene loads. Start first sets
 * the remote config defaults, then checks Firebase's dependencies asynchronously and handles the
 * result back on the main thread. On success it enables analytics collection, marks Firebase
 * initialized, raises OnInitialized and then initializes remote config. On failure it logs the
 * dependency status, and the initialized flag stays false, so the event never fires.
 */
using UnityEngine;
using Firebase;

public class FirebaseStartup : MonoBehaviour
{
    public static event System.Action OnInitialized;

    [SerializeField]
    private FirebaseRemoteConfig _FirebaseRemoteConfig = null;
    private static bool _isAnalyticsEnabled = true;
    private static bool s_isFirebaseInitialized = false;

    #region Public methods

    public static bool IsFirebaseInitialized () { return s_isFirebaseInitialized; }

    #endregion

    #region Unity callbacks

    private void Awake ()
    {
        DontDestroyOnLoad (this);
    }

    private void Start ()
    {
        _FirebaseRemoteConfig.InitializeStandards ();
        StartFirebase ();
    }

    #endregion

    #region Private methods

    public void StartFirebase ()
    {
        if (_isAnalyticsEnabled)
        {
            Loom.Initialize ();
            // ContinueWith runs off Unity's main thread, so the result is queued back through
            // Loom, which is initialized just before.
            FirebaseApp.CheckAndFixDependenciesAsync ().ContinueWith (task => { Loom.QueueOnMainThread (() => { OnDependenciesProcessed (task.Result); }); });
        }
    }

    private void OnDependenciesProcessed (DependencyStatus status)
    {
        if (status == DependencyStatus.Available)
        {
            InitializeFirebase ();
            _FirebaseRemoteConfig.Initialize ();
        }
        else
        {
            Debug.LogError (System.String.Concat ("Could not resolve all Firebase dependencies: ", status));
        }
    }

    private void InitializeFirebase ()
    {
        Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled (true);
        // The flag is set before the event is raised, so handlers already see
        // IsFirebaseInitialized return true.
        s_isFirebaseInitialized = true;

        if (OnInitialized != null)
            OnInitialized ();
    }

    #endregion
}

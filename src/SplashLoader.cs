using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Start of the first scene. Loading units (the remote config) report from any thread; once all
/// have reported, or the wait times out, the menu scene is loaded and the app counts as loaded.
/// The state is static so it outlives this scene.
/// </summary>
public class SplashLoader : MonoBehaviour
{
    [SerializeField] private string _MenuScene = "Menu";
    [SerializeField] private int _UnitsToWaitFor = 1;
    /// <summary>
    /// Without a report in this many seconds the menu loads anyway, and late units see the app as
    /// already loaded.
    /// </summary>
    [SerializeField] private float _MaxWaitSeconds = 10f;

    private static int s_reportedUnits;
    private static bool s_appLoaded;

    private float _waited;

    public static void ReportUnitInitialized()
    {
        s_reportedUnits++;
    }

    public static bool IsAppLoadingFinished()
    {
        return s_appLoaded;
    }

    private void Awake()
    {
        // A new launch starts counting again.
        s_reportedUnits = 0;
        s_appLoaded = false;
    }

    private void Update()
    {
        if (s_appLoaded)
        {
            return;
        }

        _waited += Time.unscaledDeltaTime;
        if (s_reportedUnits >= _UnitsToWaitFor || _waited >= _MaxWaitSeconds)
        {
            s_appLoaded = true;
            SceneManager.LoadScene(_MenuScene);
        }
    }
}

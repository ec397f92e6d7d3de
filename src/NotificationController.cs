/*
 * Registers itself as the static Instance in Awake and shows the count once in Start.
 * StartedMapsChanged can be called again at any time to refresh the badge.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the number of started but unfinished maps and shows it on a badge.
/// </summary>
public class NotificationController : MonoBehaviour
{
    [SerializeField] private GameObject _StartedMapsBadge;
    [SerializeField] private Text _StartedMapsCounter;

    private static NotificationController _instance;

    public static NotificationController Instance
    {
        get { return _instance; }
    }

    private int _startedMapsCount;

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        StartedMapsChanged();
    }

    private void OnDestroy()
    {
        // Clears the static reference only if it still points here, so a newer controller that has
        // already registered stays in place.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public void StartedMapsChanged()
    {
        // Counts again from the saved maps on every call instead of adjusting a stored number, so
        // the badge cannot drift from the saves.
        _startedMapsCount = SaveLoadManager.GetAllStartedMaps().Count;

        if (_StartedMapsCounter != null)
        {
            _StartedMapsCounter.text = _startedMapsCount.ToString();
        }
        if (_StartedMapsBadge != null)
        {
            // The badge is hidden at zero.
            _StartedMapsBadge.SetActive(_startedMapsCount > 0);
        }
    }
}

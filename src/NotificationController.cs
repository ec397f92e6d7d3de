using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the number of started but unfinished maps and shows it on a badge.
/// </summary>
public class NotificationController : MonoBehaviour
{
    [SerializeField] private GameObject _StartedMapsBadge;
    [SerializeField] private Text _StartedMapsCounter;

    public static NotificationController Instance { get; private set; }

    private int _startedMapsCount;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        StartedMapsChanged();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void StartedMapsChanged()
    {
        _startedMapsCount = SaveLoadManager.GetAllStartedMaps().Count;

        if (_StartedMapsCounter != null)
        {
            _StartedMapsCounter.text = _startedMapsCount.ToString();
        }
        if (_StartedMapsBadge != null)
        {
            _StartedMapsBadge.SetActive(_startedMapsCount > 0);
        }
    }
}

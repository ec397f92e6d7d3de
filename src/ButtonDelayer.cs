using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Runs onClick a short delay after the Button on the same GameObject is pressed, so the press
/// can be seen first; presses while one is pending are ignored.
/// </summary>
[RequireComponent(typeof(Button))]
public class ButtonDelayer : MonoBehaviour
{
    [SerializeField] private float _Delay = 0.15f;

    public UnityEvent onClick = new UnityEvent();

    private bool _pending;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnPressed);
    }

    private void OnDisable()
    {
        // Coroutines stop with the object, so nothing is pending any more.
        _pending = false;
    }

    private void OnPressed()
    {
        if (!_pending)
        {
            _pending = true;
            StartCoroutine(InvokeDelayed());
        }
    }

    private IEnumerator InvokeDelayed()
    {
        yield return new WaitForSeconds(_Delay);
        _pending = false;
        onClick.Invoke();
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of _Prefab, kept as children of the pool while free.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    [SerializeField] private GameObject _Prefab;

    private Stack<GameObject> _free = new Stack<GameObject>();

    public GameObject GetObject()
    {
        while (_free.Count > 0)
        {
            GameObject pooled = _free.Pop();
            // Something else may have destroyed it while it was free.
            if (pooled != null)
            {
                pooled.SetActive(true);
                return pooled;
            }
        }
        return Instantiate(_Prefab, transform, false);
    }

    /// <summary>
    /// Gives obj back to the pool after delay seconds.
    /// </summary>
    public void ReleaseObject(GameObject obj, float delay)
    {
        if (delay > 0f)
        {
            StartCoroutine(ReleaseAfter(obj, delay));
        }
        else
        {
            Release(obj);
        }
    }

    private IEnumerator ReleaseAfter(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);
        Release(obj);
    }

    private void Release(GameObject obj)
    {
        if (obj != null && !_free.Contains(obj))
        {
            obj.SetActive(false);
            _free.Push(obj);
        }
    }
}

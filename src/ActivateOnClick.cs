/*
 * Sets every GameObject in the serialized list active, in list order, whenever ActivateAll runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActivateOnClick : MonoBehaviour
{
    [SerializeField]
    List<GameObject> _objectsToActivate;

    public void ActivateAll()
    {
        for (int i = 0; i < _objectsToActivate.Count; i++)
        {
            _objectsToActivate[i].SetActive(true);
        }
    }
}

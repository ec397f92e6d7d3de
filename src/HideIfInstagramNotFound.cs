/*
 * An empty component: attaching it adds no behaviour to its object.
 */
using UnityEngine;

public class HideIfInstagramNotFound : MonoBehaviour
{
}

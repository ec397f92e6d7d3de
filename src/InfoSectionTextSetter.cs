/*
 * Each time the object is enabled, copies SubscriptionTextSetter's static subscription text into a
 * UI Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoSectionTextSetter : MonoBehaviour
{
    [SerializeField] Text _subscriptionText;

    public void OnEnable()
    {
        _subscriptionText.text = SubscriptionTextSetter.SubscriptionText;
    }
}

/*
 * Hides the subscription buy buttons and sets both vertical offsets of each bottom text to 150.
 * This happens in Start when the subscription is already active. Otherwise it waits for the static
 * subscription-active event. The handler removes itself from that event, so it runs at most once
 * per subscription.
 */
using UnityEngine;

public class DeactivateWhenSubscribtionActive : MonoBehaviour
{
    [SerializeField] GameObject[] ButtonsBuySubscription;
 
    [SerializeField] RectTransform[] BottomTexts;
    void Start()
    {
        if(VoxelPainterIAPs.GetSubscriptionState() == VoxelPainterIAPs.SubscriptionState.active)
        {
            foreach(var button in ButtonsBuySubscription)
            {
                button.SetActive(false);
            }

            foreach (var rect in BottomTexts)
            {
                // Both offsets get the same value, so the rect's height becomes exactly its anchor
                // span.
                rect.offsetMin = new Vector2(rect.offsetMin.x, 150);
                rect.offsetMax = new Vector2(rect.offsetMax.x, 150);
            }

        }
        else
        {
            VoxelPainterIAPs.OnSubscriptionActiveEvt += DeactivateObject;
        }
    }

    void DeactivateObject()
    {
        foreach (var button in ButtonsBuySubscription)
        {
            button.SetActive(false);
        }

        foreach (var rect in BottomTexts)
        {
            rect.offsetMin = new Vector2(rect.offsetMin.x, 150);
            rect.offsetMax = new Vector2(rect.offsetMax.x, 150);
        }

        VoxelPainterIAPs.OnSubscriptionActiveEvt -= DeactivateObject;
    }

}

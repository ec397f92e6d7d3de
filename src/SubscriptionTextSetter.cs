using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the subscription terms shown in the info section, with the store's price once the
/// available products arrive. Belongs on a persistent object of the first scene (next to
/// PurchaseController, before it), so it hears the products' arrival.
/// </summary>
public class SubscriptionTextSetter : MonoBehaviour
{
    private const string TERMS_FORMAT =
        "The subscription costs {0} per month and renews automatically unless it is cancelled at least " +
        "24 hours before the end of the current period. Payment is charged to your Google Play account. " +
        "You can manage or cancel the subscription in your Google Play account settings.";

    private static string _subscriptionText = string.Format(TERMS_FORMAT, "the price shown in the store");

    public static string SubscriptionText
    {
        get { return _subscriptionText; }
    }

    private void Awake()
    {
        PurchaseController.OnAvailableProductsReceivedEvt += OnAvailableProductsReceived;
    }

    private void OnDestroy()
    {
        PurchaseController.OnAvailableProductsReceivedEvt -= OnAvailableProductsReceived;
    }

    private void OnAvailableProductsReceived(List<PurchaseProduct> products, List<PurchaseProduct> subscriptions)
    {
        PurchaseProduct subscription = subscriptions.Find(x => x.productID == VoxelPainterIAPs.SubscriptionID);
        if (subscription == null && subscriptions.Count > 0)
        {
            subscription = subscriptions[0];
        }
        if (subscription != null)
        {
            _subscriptionText = string.Format(TERMS_FORMAT, subscription.Price.FormattedStringValue);
        }
    }
}

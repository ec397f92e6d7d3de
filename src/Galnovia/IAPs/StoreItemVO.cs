/*
 * Serializable holder for an item's store listing: its ID and price details, all kept as strings
 * that stay empty until set.
 */
using System;

namespace Galnovia.IAPs
{
    [Serializable]
    public class StoreItemVO
    {
        public string price = string.Empty;
        public string currencySymbol = string.Empty;
        public string formattedPrice = string.Empty;
        public string currencyCode = string.Empty;
        public string itemID = string.Empty;
    }
}

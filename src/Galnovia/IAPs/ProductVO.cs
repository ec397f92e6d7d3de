/*
 * Serializable record of a product used in a purchase. It holds the item ID, whether the product
 * is consumable, and the transaction source and reason strings.
 */
using System;

namespace Galnovia.IAPs
{
    [Serializable]
    public class ProductVO
    {
        public string itemID = string.Empty;
        public string transactionReason = string.Empty;
        public string transactionSource = string.Empty;
        public bool consumable = true;

        /// <summary>
        /// Only the ID is required. Consumable defaults to true, and the source and reason default
        /// to empty strings.
        /// </summary>
        public ProductVO (string id, bool consumable = true, string transactionSource = "", string transactionReason = "")
        {
            itemID = id;
            this.consumable = consumable;
            this.transactionSource = transactionSource;
            this.transactionReason = transactionReason;
        }
    }
}

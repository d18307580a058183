using System;
using UnityEngine.Purchasing;

namespace WelbeVel.IAP.Products
{
    /// <summary>
    /// A product of the store, found by its ID; IAPManager hands it the store's metadata and marks it
    /// purchased.
    /// </summary>
    [Serializable]
    public class IAPProduct
    {
        public string ID = "";
        public string ProductGroup = "";

        public bool IsPurchased { get; internal set; }

        ProductMetadata metadata;
        Action<ProductMetadata> waiting;

        /// <summary>
        /// Hands the store's metadata to the callback, at once if the store has answered, else when it does.
        /// </summary>
        public void GetProductMetadata(Action<ProductMetadata> callback)
        {
            if (metadata != null)
                callback(metadata);
            else
                waiting += callback;
        }

        internal void SetProductMetadata(ProductMetadata productMetadata)
        {
            metadata = productMetadata;
            Action<ProductMetadata> callbacks = waiting;
            waiting = null;
            callbacks?.Invoke(productMetadata);
        }
    }
}

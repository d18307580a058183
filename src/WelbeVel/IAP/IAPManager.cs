/*
 * Keeps the game's products and special offers and relays the store's answers to them. Start
 * registers every product ID with the purchasing module, whose OnInitialized hands back the
 * controller and extensions, gives each product its store metadata and marks the ones with a
 * receipt as bought. Purchases and restores go out through that controller and those extensions
 * and come back through ProcessPurchase, which marks the product bought and fires OnPurchase;
 * failures are only logged. Update polls each offer every frame, so offers announce their start
 * and end from there.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using WelbeVel.IAP.Products;
using WelbeVel.IAP.SpecialOffers;

namespace WelbeVel.IAP
{
    /// <summary>
    /// Holds the products and special offers, connects to the store when it starts and fires OnPurchase
    /// with each product that the store says is bought: by a purchase, a restore or a receipt it holds.
    /// </summary>
    public class IAPManager : Singleton<IAPManager>, IStoreListener
    {
        public IAPProduct[] Products = new IAPProduct[0];
        public SpecialOfferBase[] SpecialOffers = new SpecialOfferBase[0];
        public IAPProductEvent OnPurchase = new IAPProductEvent();

        IStoreController controller;
        IExtensionProvider extensions;

        void Start()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (IAPProduct product in Products)
                builder.AddProduct(product.ID, ProductType.NonConsumable);
            UnityPurchasing.Initialize(this, builder);
        }

        void Update()
        {
            foreach (SpecialOfferBase offer in SpecialOffers)
                offer.CheckOffer();
        }

        public IAPProduct GetProduct(string id)
        {
            // Returns the first product with that ID, or null when none matches.
            return Array.Find(Products, product => product.ID == id);
        }

        public IAPProduct[] GetProductGroup(string group)
        {
            return Array.FindAll(Products, product => product.ProductGroup == group);
        }

        public SpecialOfferBase GetSpecialOffer(string id)
        {
            return Array.Find(SpecialOffers, offer => offer.ID == id);
        }

        public SpecialOfferBase[] GetSpecialOffers()
        {
            // The array itself is returned, so writes to it change the manager's offers.
            return SpecialOffers;
        }

        public void BuyProduct(string id)
        {
            // Needs the store connected: controller is set only in OnInitialized.
            controller.InitiatePurchase(id);
        }

        public void RestorePurchases()
        {
            extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result => Debug.Log("Restore finished: " + result));
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            this.extensions = extensions;
            foreach (IAPProduct product in Products)
            {
                Product storeProduct = controller.products.WithID(product.ID);
                // Releases any GetProductMetadata callbacks that were queued while the store was
                // connecting.
                product.SetProductMetadata(storeProduct.metadata);
                if (storeProduct.hasReceipt)
                    SetPurchased(product);
            }
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            SetPurchased(GetProduct(e.purchasedProduct.definition.id));
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Debug.Log("Purchase of " + product.definition.id + " failed: " + reason);
        }

        void SetPurchased(IAPProduct product)
        {
            // The flag is set before Invoke so that listeners already see the product as bought.
            product.IsPurchased = true;
            OnPurchase.Invoke(product);
        }
    }

    [Serializable]
    public class IAPProductEvent : UnityEvent<IAPProduct>
    {
        //Empty for Serializability
    }
}

using System;
using WelbeVel.IAP.Products;

namespace WelbeVel.IAP.SpecialOffers
{
    /// <summary>
    /// A special offer of IAPManager for one of its products. IAPManager checks it every frame, and
    /// OnNewOffer is raised once each time the offer starts or ends.
    /// </summary>
    [Serializable]
    public abstract class SpecialOfferBase
    {
        public string ID = "";
        public string ProductId = "";

        public event Action<SpecialOfferBase, bool> OnNewOffer;

        bool running;

        //Whether the offer runs now
        public abstract bool IsSpecialOffer { get; }

        public IAPProduct GetProduct()
        {
            return IAPManager.Instance.GetProduct(ProductId);
        }

        internal void CheckOffer()
        {
            if (IsSpecialOffer == running)
                return;

            running = !running;
            OnNewOffer?.Invoke(this, running);
        }
    }
}

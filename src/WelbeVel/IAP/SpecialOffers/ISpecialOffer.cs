using System;
using WelbeVel.IAP.Products;

namespace WelbeVel.IAP.SpecialOffers
{
    /// <summary>
    /// A product sold at a discount in special offers.
    /// </summary>
    public interface ISpecialOffer
    {
        //The discount as shown, such as "-50%"
        string Discount { get; }
    }

    [Serializable]
    public class SpecialOfferProduct : DefaultProduct, ISpecialOffer
    {
        public string Discount { get; set; } = "";
    }
}

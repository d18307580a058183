using System;
using UnityEngine;

namespace WelbeVel.IAP
{
    /// <summary>
    /// Shows a string field in the inspector as a dropdown of the IDs of IAPManager's products.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IAPProductsNameAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// Narrows the product dropdown of a component to products of one type, or, with SpecialOffers, to the
    /// special offers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IAPProductMenuAttribute : Attribute
    {
        public Type Type { get; }
        public bool SpecialOffers { get; }

        public IAPProductMenuAttribute(Type type, bool specialOffers = false)
        {
            Type = type;
            SpecialOffers = specialOffers;
        }
    }
}

using System;
using UnityEngine;

namespace WelbeVel.IAP.Products
{
    /// <summary>
    /// A product with a price, to compare products of a group, and a sprite for its button.
    /// </summary>
    [Serializable]
    public class DefaultProduct : IAPProduct
    {
        public float Price;
        public Sprite Sprite;
    }
}

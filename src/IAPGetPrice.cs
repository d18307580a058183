/*
 * Shows one product's localized store price: Start fetches the product named in the inspector from
 * the IAP manager and asks it for metadata, and the callback writes the price into the text field.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using WelbeVel;
using WelbeVel.IAP;
using WelbeVel.IAP.UI;
using WelbeVel.IAP.Products;

public class IAPGetPrice : MonoBehaviour
{
    //Uses the IAPProductsName attribute to show all products in a dropdown menu
    [IAPProductsName]
    public string IAPProduct;

    public Text PriceText;

    void Start ()
    {
        IAPProduct product = Singleton<IAPManager>.Instance.GetProduct(IAPProduct);
        product.GetProductMetadata(ProductMetadata);
    }

    void ProductMetadata (ProductMetadata productMetadata)
    {
        PriceText.text = productMetadata.localizedPriceString;
    }
}

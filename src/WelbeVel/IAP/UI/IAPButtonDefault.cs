/*
 * Base purchase button for a single product. It shows the store's localized price, title and
 * description plus the product's sprite, and it enables or hides itself according to whether the
 * product is already owned. SetProduct binds a product and fills the display through a metadata
 * callback. SetButtonState applies the configured ButtonState and keeps a single OnPurchase
 * listener while the button is clickable, and ProductPurchase re-checks ownership after a
 * purchase. OnEnable reapplies the state and OnDisable drops the listener.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using WelbeVel.IAP.Products;
using WelbeVel.UI;

namespace WelbeVel.IAP.UI
{
    [IAPProductMenu(typeof(DefaultProduct))]
    [RequireComponent(typeof(UIButton))]
    public class IAPButtonDefault : IAPButton
    {
        protected UIButton button;

        [Header("IAP Info")]
        //Text fields for IAP Products Meta Data
        public Text PriceText;
        public Text TitleText;
        public Text DescriptionText;
        public Image Image;

        #region unity callbacks

        protected override void Awake()
        {
            // Fetched before base.Awake so the button reference is ready for SetButtonState, which
            // uses it in both disable modes.
            button = GetComponent<UIButton>();
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (IAPProduct != null)
            {
                SetButtonState(!IAPProduct.IsPurchased);

                if (!IAPProduct.IsPurchased)
                {
                    IAPManager.Instance.OnPurchase.RemoveListener(OnProductPurchase);
                    IAPManager.Instance.OnPurchase.AddListener(OnProductPurchase);
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Dropped on every disable; a later OnEnable re-adds it only for an unpurchased
            // product.
            IAPManager.Instance.OnPurchase.RemoveListener(OnProductPurchase);


        }
        #endregion

        public override void SetProduct(string id)
        {
            base.SetProduct(id);

            // An empty id, like a null product in the overload below, skips the display update.
            if (id == string.Empty)
                return;

            SetButtonInfo();
        }
        public override void SetProduct(IAPProduct product)
        {
            base.SetProduct(product);

            if (product == null)
                return;

            SetButtonInfo();
        }



        protected virtual void SetButtonInfo()
        {
            DefaultProduct defaultProduct = (DefaultProduct)IAPProduct;
            if (defaultProduct == null)
                return;

            // Metadata arrives through a callback into SetProductInfo, so the texts update when
            // the product delivers it. The sprite is replaced only when the product has one;
            // otherwise the old sprite stays.
            defaultProduct.GetProductMetadata(SetProductInfo);
            if (Image != null && defaultProduct.Sprite != null)
            {
                Image.sprite = defaultProduct.Sprite;
            }
        }

        //Method to set IAP Products Meta Data
        public virtual void SetProductInfo(ProductMetadata metadata)
        {
            // Each text field is optional, and unset ones are skipped.
            if (PriceText != null)
                PriceText.text = metadata.localizedPriceString;
            if (TitleText != null)
                TitleText.text = metadata.localizedTitle;
            if (DescriptionText != null)
                DescriptionText.text = metadata.localizedDescription;
        }

        //Callback when the products is purchased
        public override void ProductPurchase()
        {
            if (IAPProduct != null)
            {
                // Once IsPurchased reports true, the button turns unclickable or hidden and drops
                // its purchase listener.
                SetButtonState(!IAPProduct.IsPurchased);
            }
        }

        public override void SetButtonState(bool IsClickable)
        {
            switch (ProductPurchaseState)
            {
                case ButtonState.DisableObject:
                    button.Interactable = IsClickable;
                    // Hiding the GameObject also runs OnDisable.
                    gameObject.SetActive(IsClickable);
                    break;
                case ButtonState.DisableInteractable:
                    button.Interactable = IsClickable;
                    break;
                // Other states leave the button untouched, yet the subscription below still
                // follows IsClickable.
                default:
                    break;
            }

            if (IsClickable)
            {
                IAPManager.Instance.OnPurchase.RemoveListener(OnProductPurchase);
                IAPManager.Instance.OnPurchase.AddListener(OnProductPurchase);
            }
            else
            {
                IAPManager.Instance.OnPurchase.RemoveListener(OnProductPurchase);
            }
        }
    }
}

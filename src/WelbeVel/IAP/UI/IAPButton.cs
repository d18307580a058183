using UnityEngine;
using WelbeVel.IAP.Products;
using WelbeVel.UI;

namespace WelbeVel.IAP.UI
{
    /// <summary>
    /// What a product button does once its product is bought.
    /// </summary>
    public enum ButtonState
    {
        DisableObject,
        DisableInteractable,
        DoNothing
    }

    /// <summary>
    /// A button for one product of IAPManager, set from ProductId when it wakes; a click on its UIButton
    /// buys the product that it shows.
    /// </summary>
    public abstract class IAPButton : MonoBehaviour
    {
        [IAPProductsName]
        public string ProductId = "";
        public ButtonState ProductPurchaseState;

        public IAPProduct IAPProduct { get; protected set; }

        protected virtual void Awake()
        {
            GetComponent<UIButton>().onClick.AddListener(OnPointerClick);
            SetProduct(ProductId);
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual void OnDestroy()
        {
        }

        /// <summary>
        /// An empty id clears the product.
        /// </summary>
        public virtual void SetProduct(string id)
        {
            ProductId = id;
            IAPProduct = id == string.Empty ? null : IAPManager.Instance.GetProduct(id);
        }

        public virtual void SetProduct(IAPProduct product)
        {
            ProductId = product == null ? string.Empty : product.ID;
            IAPProduct = product;
        }

        //Callback when the product that the button shows is purchased
        public abstract void ProductPurchase();

        public abstract void SetButtonState(bool IsClickable);

        //Listener of IAPManager.OnPurchase
        public void OnProductPurchase(IAPProduct product)
        {
            if (product == IAPProduct)
                ProductPurchase();
        }

        public void OnPointerClick()
        {
            IAPManager.Instance.BuyProduct(IAPProduct.ID);
        }
    }
}

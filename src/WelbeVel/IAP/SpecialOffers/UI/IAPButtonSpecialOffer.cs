/*
 * Shows a fixed default product on a purchase button and swaps in a special offer's product while
 * an offer for the same product group is running. SetProduct stores the default product.
 * SetButtonState and OnEnable subscribe OnSpecialOffer to every offer from the IAP manager and
 * replay each offer's current state. OnSpecialOffer decides whether to adopt or drop an offer, and
 * SetSpecialOfferInformation switches the discount, timer and reference-price objects and the
 * shown product info. Update counts down to the adopted offer's end, and purchase, disable and
 * destroy unsubscribe or revert to the default display.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
using WelbeVel.IAP.UI;
using WelbeVel.IAP.Products;

namespace WelbeVel.IAP.SpecialOffers.UI
{
    public class IAPButtonSpecialOffer : IAPButtonDefault
    {
        [Header ("Special Offer Information")]
        public bool ShowDefaultOffer;
        [Space]
        public Text TimerText;
        public GameObject TimerObject;
        [Space]
        public Text DefaultPrice;
        public GameObject DefaultPriceGameObject;

        public Text DiscountText;
        public GameObject DiscountGameObject;

        /// <summary>
        /// The offer whose product is shown now; null while the default product is shown.
        /// </summary>
        protected SpecialOfferBase currentSpecialOffer;

        /// <summary>
        /// The product given to SetProduct, kept so the button can revert to it when an offer ends;
        /// IAPProduct points at whichever product is shown.
        /// </summary>
        protected DefaultProduct defaultProduct;
        protected DateTime OfferEndTime = new DateTime();

        public override void SetProduct(string id)
        {
            // Detaches the previous product first: SetButtonState(false) unsubscribes from every
            // offer and from purchases.
            if (IAPProduct != null)
            {
                SetButtonState(false);
            }

            ProductId = id;
            // An empty id stops here after ProductId is updated; IAPProduct is not cleared.
            if (id == string.Empty)
                return;

               
            IAPProduct = IAPManager.Instance.GetProduct(id);

            defaultProduct = (DefaultProduct)IAPProduct;
            // Resets to the default display before SetButtonState replays the offers, which may
            // switch straight to an active offer.
            SetSpecialOfferInformation(false);

            if (IAPProduct != null)
            {
                SetButtonInfo();
                // Clickable only if unpurchased; the true branch also subscribes to every offer
                // and replays them.
                SetButtonState(!IAPProduct.IsPurchased);
            }
        }
        public override void SetProduct(IAPProduct product)
        {
            if (IAPProduct != null)
            {
                SetButtonState(false);
            }

            ProductId = product.ID;
            IAPProduct = product;
            defaultProduct = (DefaultProduct)IAPProduct;
            // Same sequence as the id overload, without the empty-id stop.
            SetSpecialOfferInformation(false);

            if (IAPProduct != null)
            {

                SetButtonInfo();
                SetButtonState(!IAPProduct.IsPurchased);
            }
        }

        protected override void SetButtonInfo()
        {
            base.SetButtonInfo();

            if (defaultProduct != null)
            {
                if (DefaultPrice != null)
                {
                    // DefaultPrice shows the highest price in the product's group, as the
                    // reference next to the current price.
                    DefaultProduct mostExpensiveIAPInGroup = GetMostExpensiveIAP(defaultProduct.ProductGroup);
                    if (mostExpensiveIAPInGroup != null)
                    {
                        mostExpensiveIAPInGroup.GetProductMetadata((meta) =>
                        {
                            DefaultPrice.text = meta.localizedPriceString;
                        }
                        );
                    }
                }
            }

        }

        /// <summary>
        /// Scans the group and keeps the DefaultProduct with the strictly highest Price. Ties keep
        /// the first one, products priced at 0 or less never win, and the result is null if no
        /// product is above 0. Example: prices 0.99, 4.99, 4.99 return the first 4.99 product.
        /// </summary>
        protected DefaultProduct GetMostExpensiveIAP(string groupName)
        {
            IAPProduct[] products = IAPManager.Instance.GetProductGroup(groupName);

            DefaultProduct highestPriceProduct = null;
            float highestPrice = 0;

            foreach (IAPProduct product in products)
            {
                // This local shadows the defaultProduct field; entries that are not DefaultProduct
                // are skipped.
                DefaultProduct defaultProduct = product as DefaultProduct;

                if (defaultProduct == null)
                    continue;

                if (defaultProduct.Price > highestPrice)
                {
                    highestPrice = defaultProduct.Price;
                    highestPriceProduct = defaultProduct;
                }
            }

            return highestPriceProduct;
        }

        /// <summary>
        /// Runs for each offer event and each replay. An event from the offer currently shown that
        /// has ended, or has no product, reverts to the default product and clears
        /// currentSpecialOffer. Otherwise an active offer is adopted only when its product's
        /// non-empty group equals the default product's group. For example, with a default product
        /// in group Gems, an active offer whose product is in Gems takes over, one in Coins is
        /// ignored, and an ended offer that is not the current one changes nothing.
        /// </summary>
        protected virtual void OnSpecialOffer(SpecialOfferBase specialOffer, bool isSpecialOffer)
        {
            IAPProduct product = specialOffer.GetProduct();

            //Previous Special Offer to make sure that the old offer gets overwritten
            if (currentSpecialOffer != null && currentSpecialOffer == specialOffer)
            {
                if (product == null || isSpecialOffer == false)
                {
                    IAPProduct = defaultProduct;
                    SetSpecialOfferInformation(false);
                    SetButtonInfo();
                    currentSpecialOffer = null;
                    return;
                }

            }
         

            // Stops if there is no default product to compare with or the offer's product has an
            // empty group.
            if (product == null || defaultProduct == null || product.ProductGroup == string.Empty)
                return;
            
            if (product.ProductGroup == defaultProduct.ProductGroup && isSpecialOffer == true)
            {
                IAPProduct = product;
                currentSpecialOffer = specialOffer;
                SetSpecialOfferInformation(true);
            }

        }

        protected virtual void SetSpecialOfferInformation(bool isSpecialOffer)
        {

            if (DiscountGameObject != null)
            {
                DiscountGameObject.SetActive(isSpecialOffer);
            }

            if(TimerObject != null)
            {
                TimerObject.SetActive(isSpecialOffer);
            }

            if (DefaultPriceGameObject != null)
            {
                DefaultPriceGameObject.SetActive(isSpecialOffer);
            }

            // With true, currentSpecialOffer must already be set, as OnSpecialOffer does just
            // before this call; with false the default product is shown.
            IAPProduct product = (isSpecialOffer == true) ? currentSpecialOffer.GetProduct() : this.defaultProduct;
            DefaultProduct shownProduct = (DefaultProduct)product;
            if (isSpecialOffer == true)
            {
                if (currentSpecialOffer != null)
                    OfferEndTime = ((DailyOffer)currentSpecialOffer).GetEndTime();

                //Set the Default Product Button Information and enable the Discount and Timer UI element
                if (shownProduct != null)
                {
                    shownProduct.GetProductMetadata(SetProductInfo);
                    // An offer product that is already purchased is shown but stays unclickable.
                    button.Interactable = !product.IsPurchased;
                    if (Image != null && shownProduct.Sprite != null)
                    {
                        Image.sprite = shownProduct.Sprite;
                    }
                }

                // The discount text comes from the product itself when it implements
                // ISpecialOffer.
                ISpecialOffer SpecialOffer = product as ISpecialOffer;
                if(SpecialOffer != null )
                {
                    if (DiscountText != null)
                    {
                        DiscountText.text = SpecialOffer.Discount;
                    }
                }
            }
            else
            {
                if (shownProduct != null)
                {
                    // The default branch leaves button.Interactable and the discount text as they
                    // were.
                    this.defaultProduct.GetProductMetadata(SetProductInfo);
                    if (Image != null && shownProduct.Sprite != null)
                    {
                        Image.sprite = shownProduct.Sprite;
                    }
                }
            }

        }

        //Callback when the products is purchased
        public override void ProductPurchase()
        {
            // The base call recomputes clickability from IsPurchased; the display then falls back
            // to the default product's info and hides the offer elements.
            base.ProductPurchase();
            SetSpecialOfferInformation(false);
        }

        public override void SetButtonState(bool ButtonEnableState)
        {
            switch (ProductPurchaseState)
            {
                case ButtonState.DisableObject:
                    // DisableObject hides this whole GameObject, which also runs OnDisable and its
                    // unsubscriptions.
                    this.gameObject.SetActive(ButtonEnableState);
                    break;
                case ButtonState.DisableInteractable:
                    button.Interactable = ButtonEnableState;
                    break;
                default:
                    break;
            }

            if (ButtonEnableState)
            {
                // Removed before it is added, so with OnEnable subscribing as well each offer still
                // holds one handler of this button.
                foreach (SpecialOfferBase offer in IAPManager.Instance.GetSpecialOffers())
                {
                    offer.OnNewOffer -= OnSpecialOffer;
                    offer.OnNewOffer += OnSpecialOffer;
                    // Replaying the current state lets an offer that is already running show at
                    // once, without waiting for its next event.
                    OnSpecialOffer(offer, offer.IsSpecialOffer);
                }

                IAPManager.Instance.OnPurchase.RemoveListener(OnProductPurchase);
                IAPManager.Instance.OnPurchase.AddListener(OnProductPurchase);
            }
            else
            {
                // A non-clickable state drops every offer handler and the purchase listener.
                foreach (SpecialOfferBase offer in IAPManager.Instance.GetSpecialOffers())
                {
                    offer.OnNewOffer -= OnSpecialOffer;
                }

                IAPManager.Instance.OnPurchase.RemoveListener(OnProductPurchase);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The discount object starts hidden; the replay below shows it again if an offer is
            // adopted.
            if(DiscountGameObject != null)
            {
                DiscountGameObject.SetActive(false);
            }

            // An owned default product shows plain info and subscribes to no offers here.
            if (defaultProduct != null && defaultProduct.IsPurchased == true)
            {
                SetSpecialOfferInformation(false);
            }
            else
            {
                SpecialOfferBase[] offers = IAPManager.Instance.GetSpecialOffers();

                if (offers != null)
                {
                    foreach (SpecialOfferBase offer in offers)
                    {
                        offer.OnNewOffer -= OnSpecialOffer;
                        offer.OnNewOffer += OnSpecialOffer;

                        //Invokes the on Special Offer Update
                        OnSpecialOffer(offer, offer.IsSpecialOffer);
                    }
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            SpecialOfferBase[] offers = IAPManager.Instance.GetSpecialOffers();

            if (offers != null)
            {
                foreach (SpecialOfferBase offer in offers)
                {
                    offer.OnNewOffer -= OnSpecialOffer;
                }
            }
        }

        protected void Update()
        {
            // Counts down only while an offer is shown; with 2 hours 3 minutes 4 seconds left the
            // text is 02:03:04, and an expired offer reads 00:00:00.
            if (TimerText != null && currentSpecialOffer != null)
            {
                TimeSpan timeRemaining = OfferEndTime.Subtract(DateTime.Now);
                if (timeRemaining.Ticks < 0)
                {
                    timeRemaining = new TimeSpan();
                }
                SetTimeText(string.Format("{0:D2}:{1:D2}:{2:D2}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds));
            }
        }

        /// <summary>
        /// Virtual so subclasses can decorate the countdown string before it reaches TimerText.
        /// </summary>
        protected virtual void SetTimeText(string time)
        {
            if(TimerText != null)
            {
                TimerText.text = time;
            }
        }

        /// <summary>
        /// Unsubscribes from every offer, as OnDisable does, so no offer keeps calling into a
        /// destroyed button.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            SpecialOfferBase[] offers = IAPManager.Instance.GetSpecialOffers();

            if (offers != null)
            {
                foreach (SpecialOfferBase offer in offers)
                {
                    offer.OnNewOffer -= OnSpecialOffer;
                }
            }
        }
    }
}

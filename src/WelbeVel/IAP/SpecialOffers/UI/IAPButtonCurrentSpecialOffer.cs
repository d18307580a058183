/*
 * Drives a purchase button that is bound to one special offer rather than to a fixed product. On
 * enable it looks up the offer by ProductId, subscribes SetButtonInformation to the offer's
 * OnNewOffer event and calls it at once with the offer's current state; disable and destroy remove
 * that handler. Each call swaps the shown product for the offer's product, toggles the discount
 * and timer objects, fills price, title, sprite and discount text, and records the offer's end
 * time. Update turns that end time into a countdown every frame.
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
    [IAPProductMenu (typeof (SpecialOfferBase), true)]
    public class IAPButtonCurrentSpecialOffer : IAPButtonDefault
    {
        //This is set to true if a UI change should happen if no special offer is avaiable
        [Header ("Special Offer Information")]
        public bool ShowDefaultOffer;
        [Space]
        public Text TimerText;
        public GameObject TimerObject;
        [Space]
        public Text DiscountText;
        public GameObject DiscountGameObject;

        public GameObject SpecialOfferGameObject;

        /// <summary>
        /// Stays at the default DateTime until an active offer sets it, so the countdown reads
        /// 00:00:00 before then: the difference is negative and gets clamped.
        /// </summary>
        protected DateTime OfferEndTime = new DateTime();

        public SpecialOfferBase specialOfferBase { get; protected set; }

        protected override void OnEnable()
        {
            base.OnEnable();


            // The lookup runs only while no offer is cached, so a re-enabled button keeps the
            // offer it first found.
            if (specialOfferBase == null)
                specialOfferBase = IAPManager.Instance.GetSpecialOffer(ProductId);

            if (specialOfferBase != null)
            {
                specialOfferBase.OnNewOffer += SetButtonInformation;
                SetButtonInformation(specialOfferBase, specialOfferBase.IsSpecialOffer);
            }
            else
            {
                // No offer matches ProductId, so the offer panel stays hidden and no event is
                // subscribed.
                SpecialOfferGameObject.SetActive(false);
            }

    
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if(specialOfferBase != null)
            {
               specialOfferBase.OnNewOffer -= SetButtonInformation;
            }
        }
        
        protected virtual void SetButtonInformation(SpecialOfferBase specialOffer, bool isSpecialOffer)
        {
            IAPProduct = specialOffer.GetProduct();

            // With ShowDefaultOffer set, the discount and timer show only while the offer runs,
            // and the product info below is filled either way. Without it they stay visible, the
            // button is clickable only for an active, unpurchased offer, and nothing more is
            // filled once the offer ends.
            if(ShowDefaultOffer)
            {

                if (DiscountGameObject != null)
                {
                    DiscountGameObject.SetActive(isSpecialOffer);
                }

                if (TimerObject != null)
                {
                    TimerObject.SetActive(isSpecialOffer);
                }
            }
            else
            {
                if (DiscountGameObject != null)
                {
                    DiscountGameObject.SetActive(true);
                }

                if (TimerObject != null)
                {
                    TimerObject.SetActive(true);
                }

                SetButtonState(isSpecialOffer && !IAPProduct.IsPurchased);

                if (isSpecialOffer == false)
                    return;
            }

            if (IAPProduct == null)
            {
                SpecialOfferGameObject.SetActive(false);
                return;
            }

            DefaultProduct defaultProduct = (DefaultProduct)IAPProduct;
            if (defaultProduct == null)
                return;

            // The end time is read through DailyOffer, so the offer behind this button is expected
            // to be of that type.
            OfferEndTime = ((DailyOffer)specialOffer).GetEndTime();

            Debug.Log("ID is: "+specialOffer.GetProduct().ID);
            if (defaultProduct != null)
            {
                defaultProduct.GetProductMetadata(SetProductInfo);
                // Purchase state wins over offer state here: an owned product leaves the button
                // unclickable even while the offer runs.
                button.Interactable = !defaultProduct.IsPurchased;
                if (Image != null && defaultProduct.Sprite != null)
                {
                    Image.sprite = defaultProduct.Sprite;
                }
            }

            ISpecialOffer SpecialOffer = IAPProduct as ISpecialOffer;
            if (DiscountText != null && SpecialOffer != null)
            {
                DiscountText.text = SpecialOffer.Discount;
            }

            
        }

        protected void Update()
        {
            if(TimerText != null)
            {
                TimeSpan timeRemaining = OfferEndTime.Subtract(DateTime.Now);
                // Clamped so that an expired offer reads 00:00:00; for example, 1 hour 5 minutes 9
                // seconds left formats as 01:05:09.
                if (timeRemaining.Ticks < 0)
                {
                    timeRemaining = new TimeSpan();
                }
                TimerText.text = "<size=14>ENDS IN</size> <color=red>" + string.Format("{0:D2}:{1:D2}:{2:D2}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds) + "</color>";
            }
        }  

        public override void OnDestroy()
        {
            base.OnDestroy();

            if(specialOfferBase != null)
            {
                specialOfferBase.OnNewOffer -= SetButtonInformation;
            }
        }


        public override void SetButtonState(bool IsClickable)
        {
            switch (ProductPurchaseState)
            {
                case ButtonState.DisableObject:
                    button.Interactable = IsClickable;
                    // Unlike the base class, the DisableObject state toggles
                    // SpecialOfferGameObject instead of this component's GameObject.
                    SpecialOfferGameObject.SetActive(IsClickable);
                    break;
                case ButtonState.DisableInteractable:
                    button.Interactable = IsClickable;
                    break;
                default:
                    break;
            }

            if (IsClickable)
            {
                // Removed before it is added, so repeated calls leave one purchase listener; a
                // non-clickable state drops it.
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

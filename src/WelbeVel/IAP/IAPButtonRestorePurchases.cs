using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WelbeVel.UI;

namespace WelbeVel.IAP
{
    public class IAPButtonRestorePurchases : MonoBehaviour
    {
        public UIButton Button;

        /// <summary>
        /// Unity cannot serialize a generic UnityEvent&lt;bool&gt;, hence the BoolEvent subclass.
        /// </summary>
        public BoolEvent DisableEventIOS;
        public bool DisableIfNotIOS = true;

        protected virtual void Start()
        {
            if (Button == null)
                Button = GetComponent<UIButton>();

            if (Button != null)
            {
                // Button falls back to the UIButton on this object when not assigned in the
                // inspector.
                Button.onClick.AddListener(OnPointerClick);
            }

            if (DisableIfNotIOS && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                // With DisableIfNotIOS set, the button hides itself on every platform but iOS, after
                // its click listener is attached.
                gameObject.SetActive(false);
            }

        }

        public void OnPointerClick()
        {
            IAPManager.Instance.RestorePurchases();
        }
    }


    [Serializable]
    public class BoolEvent : UnityEvent<bool>
    {
        //Empty for Serializability
    }
}

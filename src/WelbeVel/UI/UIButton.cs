using UnityEngine;
using UnityEngine.Events;

namespace WelbeVel.UI
{
    /// <summary>
    /// A button: a click runs onClick, unless the button is not interactable.
    /// </summary>
    public class UIButton : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool Interactable = true;

        public void OnPointerClick()
        {
            if (Interactable)
                onClick.Invoke();
        }
    }
}

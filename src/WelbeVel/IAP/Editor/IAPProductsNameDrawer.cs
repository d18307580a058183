using System;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace WelbeVel.IAP.Editor
{
    /// <summary>
    /// Draws a string field marked [IAPProductsName] as a dropdown of the IDs of the products of the
    /// scene's IAPManager. IAPProductMenu on the component's class narrows it to products of that type,
    /// or, with its flag, lists the special offers instead.
    /// </summary>
    [CustomPropertyDrawer(typeof(IAPProductsNameAttribute))]
    public class IAPProductsNameDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            //The editor runs no Awake, so the manager is looked up in the scene
            IAPManager manager = UnityEngine.Object.FindObjectOfType<IAPManager>();
            IAPProductMenuAttribute menu = property.serializedObject.targetObject.GetType().GetCustomAttribute<IAPProductMenuAttribute>();

            string[] ids = menu != null && menu.SpecialOffers
                ? manager.GetSpecialOffers().Where(menu.Type.IsInstanceOfType).Select(offer => offer.ID).ToArray()
                : manager.Products.Where(product => menu == null || menu.Type.IsInstanceOfType(product)).Select(product => product.ID).ToArray();

            int index = EditorGUI.Popup(position, label.text, Array.IndexOf(ids, property.stringValue), ids);
            if (index >= 0)
                property.stringValue = ids[index];
        }
    }
}

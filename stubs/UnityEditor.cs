// Stand-in for the engine's editor (UnityEditor): not the editor. Only what the product dropdown's drawer
// calls, and Inspector.Draw, the host's call that draws a component's inspector through the registered
// property drawers. The popup prints its label, its choices and the current one.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomPropertyDrawer : Attribute
    {
        internal readonly Type type;
        public CustomPropertyDrawer(Type type) => this.type = type;
    }

    public abstract class PropertyDrawer
    {
        public abstract void OnGUI(Rect position, SerializedProperty property, GUIContent label);
    }

    public class SerializedObject
    {
        public Object targetObject { get; internal set; }
    }

    public class SerializedProperty
    {
        internal FieldInfo member;
        public SerializedObject serializedObject { get; internal set; }

        public string stringValue
        {
            get => (string)member.GetValue(serializedObject.targetObject);
            set => member.SetValue(serializedObject.targetObject, value);
        }
    }

    public static class EditorGUI
    {
        /// <summary>The option that the host picks in the next popup, as a user would; unset, the popup keeps the current one.</summary>
        public static string Pick;

        public static int Popup(Rect position, string label, int selectedIndex, string[] displayedOptions)
        {
            Console.WriteLine(label + ": " + string.Join(", ", displayedOptions) + " (current: " + (selectedIndex >= 0 ? displayedOptions[selectedIndex] : "none") + ")");
            int index = Pick == null ? selectedIndex : Array.IndexOf(displayedOptions, Pick);
            Pick = null;
            return index;
        }
    }

    public static class Inspector
    {
        /// <summary>Draws each public field of the target that carries an attribute with a registered drawer.</summary>
        public static void Draw(Object target)
        {
            foreach (FieldInfo field in target.GetType().GetFields())
                foreach (PropertyAttribute attribute in field.GetCustomAttributes<PropertyAttribute>())
                    foreach (Type drawer in target.GetType().Assembly.GetTypes().Where(t => t.GetCustomAttribute<CustomPropertyDrawer>()?.type == attribute.GetType()))
                        ((PropertyDrawer)Activator.CreateInstance(drawer)).OnGUI(new Rect(),
                            new SerializedProperty { member = field, serializedObject = new SerializedObject { targetObject = target } }, new GUIContent(field.Name));
        }
    }
}

// Stand-in for the Unity engine: Input, Camera, CanvasGroup, UI Text, Gizmos, Debug, and SceneData (scene loading).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        /// <summary>
        /// An axis that was never set gives 0 here, whereas Unity throws an ArgumentException for
        /// an axis name that is not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out var v) ? v : 0f;

        // stand-in: the input device.
        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;

        internal static void ResetAxes() => s_Axes.Clear();
    }

    public class Camera : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // The renderer is not rebuilt: draw calls do nothing.
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    // stand-in: what Unity's scene loading does when it fills serialized fields.
    public static class SceneData
    {
        private const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Sets the field by name on the target's type or a base type; returns the target for chaining.
        public static T Set<T>(T target, string fieldName, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var field = t.GetField(fieldName, FLAGS);
                if (field == null) continue;
                if (value is IConvertible && field.FieldType.IsPrimitive && value.GetType() != field.FieldType)
                    value = Convert.ChangeType(value, field.FieldType);
                field.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().FullName, fieldName);
        }

        // What deserialization gives a new object: null serialized arrays, lists and [Serializable]
        // classes become empty ones.
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 4) return;
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(FLAGS))
                {
                    var type = field.FieldType;
                    if (field.GetValue(target) != null || (!field.IsPublic && !field.IsDefined(typeof(SerializeField)))) continue;
                    if (type.IsArray) field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) field.SetValue(target, Activator.CreateInstance(type));
                    else if (type.IsClass && Attribute.IsDefined(type, typeof(SerializableAttribute)) && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var value = Activator.CreateInstance(type);
                        FillDefaults(value, depth + 1);
                        field.SetValue(target, value);
                    }
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.black;
    }
}

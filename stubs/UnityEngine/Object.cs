// Stand-in for the Unity engine: Object and GameObject (identity, look-ups, activation, destruction).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        private string m_Name = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : (other == null && IsNull(this));
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>
        /// Destruction happens at once here, including deactivation and OnDestroyed calls, whereas
        /// Unity defers it to the end of the frame. A Transform takes its whole GameObject with it
        /// here, while Unity refuses to destroy a Transform and logs an error.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Transform t) t.gameObject.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else obj.m_Destroyed = true;
        }

        // Clones original's whole GameObject with its children and returns original's counterpart in the clone.
        public static T Instantiate<T>(T original) where T : Object
        {
            // An original that is neither a GameObject nor a Component fails this cast here, while
            // Unity can clone other Object types such as a ScriptableObject.
            var source = original is Component component ? component.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(source.transform, null, map);
            root.name = source.name + "(Clone)";
            root.transform.localPosition = source.transform.position;
            root.transform.localRotation = source.transform.rotation;
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            root.SetActive(source.activeSelf);
            return (T)map[original];
        }

        // Built inactive, so adding components wakes nothing; the root's activeSelf is set last by Instantiate.
        private static GameObject CloneTree(Transform original, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            go.tag = original.gameObject.tag;
            go.layer = original.gameObject.layer;
            go.transform.localPosition = original.localPosition;
            go.transform.localRotation = original.localRotation;
            go.transform.localScale = original.localScale;
            map[original.gameObject] = go;
            map[original] = go.transform;
            foreach (var c in original.gameObject.m_Components)
                if (!(c is Transform)) map[c] = go.AddComponent(c.GetType());
            foreach (var child in original.m_Children)
                CloneTree(child, go.transform, map);
            if (parent != null) go.SetActive(original.gameObject.activeSelf);
            return go;
        }

        // Engine types copy every field but their [NonSerialized] runtime state; game types only serialized fields.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var field in t.GetFields(FLAGS))
                    if (!field.IsDefined(typeof(NonSerializedAttribute)) && (engine || field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
            }
        }

        // Objects map into the clone (others are kept), collections are copied, [Serializable] classes deep-copied.
        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var clone) ? clone : o;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                case IList list when list.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
                case IDictionary dictionary:
                    var newDictionary = (IDictionary)Activator.CreateInstance(dictionary.GetType());
                    foreach (DictionaryEntry entry in dictionary) newDictionary[CopyValue(entry.Key, map)] = CopyValue(entry.Value, map);
                    return newDictionary;
            }
            var type = value.GetType();
            if (!type.IsClass || !Attribute.IsDefined(type, typeof(SerializableAttribute)) || type.GetConstructor(Type.EmptyTypes) == null) return value;
            var instance = Activator.CreateInstance(type);
            CopyFields(value, instance, map);
            return instance;
        }

        public static T[] FindObjectsOfType<T>()
        {
            var result = new List<T>();
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
            {
                foreach (var go in Engine.s_Objects)
                    if (!go.m_Destroyed && go.activeInHierarchy && go is T t) result.Add(t);
                return result.ToArray();
            }
            foreach (var c in Engine.s_Components)
                if (!c.m_Destroyed && c is T t && c.gameObject.activeInHierarchy) result.Add(t);
            return result.ToArray();
        }

        public static T FindObjectOfType<T>()
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : default;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        private bool m_ActiveSelf = true;
        private Transform m_Transform;

        public GameObject(string name)
        {
            this.name = name;
            Engine.s_Objects.Add(this);
            m_Transform = AddComponent<Transform>();
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag matches plain strings, whereas
        /// Unity rejects a tag that is not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// There is no range check here, while Unity only allows layers 0 to 31 and reports an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                var parent = ReferenceEquals(m_Transform, null) ? null : m_Transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>
        /// Only the name is matched here, whereas Unity also accepts a slash-separated path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var go in Engine.s_Objects)
                if (!go.m_Destroyed && go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            if (before != activeInHierarchy) OnActiveInHierarchyChanged(!before);
        }

        // Walks the subtree whose activeInHierarchy just flipped: wakes/enables or disables scripts.
        internal void OnActiveInHierarchyChanged(bool nowActive)
        {
            if (!m_ActiveSelf) return;
            foreach (var c in m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                if (nowActive) c.Activate();
                else c.Deactivate();
            }
            foreach (var child in m_Transform.m_Children.ToArray())
                child.gameObject.OnActiveInHierarchyChanged(nowActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) return null;
            var c = (Component)Activator.CreateInstance(componentType, true);
            SceneData.FillDefaults(c);
            c.m_GameObject = this;
            m_Components.Add(c);
            Engine.s_Components.Add(c);
            if (activeInHierarchy) c.Activate();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) result.Add(t);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result, true);
            return result.Count > 0 ? result[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result, false);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(this, includeInactive, result, false);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        // Depth-first in hierarchy order, the object itself first.
        private static bool Collect<T>(GameObject go, bool includeInactive, List<T> result, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (var c in go.m_Components)
            {
                if (c.m_Destroyed || !(c is T t)) continue;
                result.Add(t);
                if (firstOnly) return true;
            }
            foreach (var child in go.m_Transform.m_Children)
                if (Collect(child.gameObject, includeInactive, result, firstOnly)) return true;
            return false;
        }

        // stand-in: the physics part sends trigger/collision messages through this.
        internal void SendMessageToScripts(string methodName, object arg)
        {
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.enabled)
                    Messages.Invoke(mb, methodName, arg, true);
        }

        internal void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (var child in m_Transform.m_Children.ToArray())
                child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in m_Components.ToArray())
            {
                if (wasActive) c.Deactivate();
                c.OnDestroyed();
            }
            m_Transform.DetachFromParent();
            m_Destroyed = true;
        }
    }
}

// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour, ScriptableObject, StateMachineBehaviour,
// script attributes, and the by-name message dispatch that calls script methods such as Awake or Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject != null ? m_GameObject.transform : null;

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
        internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);

        // Called when the object becomes active in hierarchy (or the component is added to an active one).
        internal virtual void Activate() { m_Awoken = true; }
        internal virtual void Deactivate() { }
        internal virtual void OnDestroyed() { m_Destroyed = true; }

        internal void DestroyNow()
        {
            if (m_GameObject.activeInHierarchy) Deactivate();
            OnDestroyed();
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!m_Awoken || m_Destroyed || !m_GameObject.activeInHierarchy) return;
                if (value) OnEnabledHook();
                else OnDisabledHook();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy;

        internal override void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                OnAwake();
            }
            if (m_Enabled && !m_Destroyed) OnEnabledHook();
        }

        internal override void Deactivate()
        {
            if (m_Awoken && m_Enabled) OnDisabledHook();
        }

        internal virtual void OnAwake() { }
        internal virtual void OnEnabledHook() { }
        internal virtual void OnDisabledHook() { }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Started;

        internal override void OnAwake() => Messages.Invoke(this, "Awake");
        internal override void OnEnabledHook() => Messages.Invoke(this, "OnEnable");
        internal override void OnDisabledHook() => Messages.Invoke(this, "OnDisable");

        internal override void Deactivate()
        {
            base.Deactivate();
            Engine.StopCoroutines(this);
        }

        internal override void OnDestroyed()
        {
            bool awoken = m_Awoken;
            base.OnDestroyed();
            Engine.StopCoroutines(this);
            if (awoken) Messages.Invoke(this, "OnDestroy");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            Engine.StopCoroutine(this, routine);
        }

    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SceneData.FillDefaults(so);
            so.name = "";
            Messages.Invoke(so, "Awake");
            Messages.Invoke(so, "OnEnable");
            return so;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type constructor exists here; Unity's attribute also takes two or three
        /// types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    // stand-in: Unity calls script messages by name, whatever their access; this finds them by reflection,
    // the most-derived declaration winning, cached per type, name and arity.
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, bool), MethodInfo> s_Cache = new Dictionary<(Type, string, bool), MethodInfo>();
        private const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Find(Type type, string name, bool hasArg)
        {
            var key = (type, name, hasArg);
            if (s_Cache.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && found == null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(FLAGS))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int count = m.GetParameters().Length;
                    if (count == 1 && hasArg) { found = m; break; }
                    if (count == 0) found = m;
                }
            }
            s_Cache[key] = found;
            return found;
        }


        internal static bool Invoke(object target, string name) => Invoke(target, name, null, false);

        internal static bool Invoke(object target, string name, object arg, bool hasArg)
        {
            var m = Find(target.GetType(), name, hasArg);
            if (m == null) return false;
            try
            {
                // A returned IEnumerator is dropped, so an IEnumerator Start does not run as a
                // coroutine here, as it would in Unity.
                m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // The script's exception propagates to the caller; Unity logs an exception thrown
                // from a message and goes on with the other scripts.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }
    }
}

/*
 * Base trigger volume for gameplay. It raises Enter and Leave events for any collider and can stop
 * raising Enter after a set number of activations. Subclasses override the trigger callbacks and
 * call the base first. The director's Initialize must run before Enter fires, and Deinitialize
 * drops all subscribers. In the editor it draws its box or sphere collider, in magenta when a
 * ScaryObject sits on it or its parent.
 */
using System;
using UnityEngine;

namespace Game.Gameplay
{
    [RequireComponent(typeof(Collider))]
    public class Trigger : BaseBehaviour, IGameplayObject
    {
        /// <summary>
        /// Zero means no limit. Any other value stops Enter once AddActivation has been called that
        /// many times.
        /// </summary>
        [SerializeField] private int m_MaxActivations;

        private int m_Activations;
        private bool m_IsInitialized;

        public event Action<Trigger, Collider> Enter
        {
            add => m_Enter += value;
            remove => m_Enter -= value;
        }

        public event Action<Trigger, Collider> Leave
        {
            add => m_Leave += value;
            remove => m_Leave -= value;
        }

        private event Action<Trigger, Collider> m_Enter;
        private event Action<Trigger, Collider> m_Leave;

        protected GameplayDirector GameplayDirector { get; private set; }

        public void AddActivation()
        {
            // Capped at the limit. With a limit of 2, a third call leaves the count at 2; with a
            // limit of 0, the count stays 0.
            m_Activations = Mathf.Min(m_MaxActivations, m_Activations + 1);
        }

        bool IGameplayObject.IsInitialized => m_IsInitialized;
        GameplayDirector IGameplayObject.GameplayDirector => GameplayDirector;

        void IGameplayObject.Initialize(GameplayDirector director)
        {
            GameplayDirector = director;
            m_IsInitialized = true;
        }

        void IGameplayObject.Deinitialize()
        {
            // Removes every subscriber, so listeners must subscribe again after a later
            // Initialize.
            m_Enter = null;
            m_Leave = null;
        }

        void IGameplayObject.Reset()
        {
            // NOP
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            if (m_MaxActivations != 0)
            {
                // Only Enter is capped; Leave keeps firing after the limit is reached.
                if (m_Activations == m_MaxActivations) return;
            }

            // Enter is held back until the director has initialized this trigger.
            if (GameplayDirector == null) return;

            m_Enter.SafeInvoke(this, other);
        }

        protected virtual void OnTriggerExit(Collider other)
        {
            m_Leave.SafeInvoke(this, other);
        }

        protected virtual void OnTriggerStay(Collider other)
        {
            // NOP
        }

        private void OnDrawGizmos()
        {
            var scary = transform.GetComponent<ScaryObject>();
            if (scary == null) scary = transform.parent != null ? transform.parent.GetComponent<ScaryObject>() : null;
            
            var color = scary != null ? Color.magenta : new Color(0f, 1f, 0f);
            
            color.a = 0.5f;
            
            Gizmos.color = color;

            var collider = GetComponent<Collider>();

            if (collider is BoxCollider box)
            {
                Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
                Gizmos.DrawCube(box.center, box.size);
            }
            else if (collider is SphereCollider sphere)
            {
                // Spheres are drawn at the world position plus the centre offset, without the
                // transform's rotation or scale.
                Gizmos.DrawSphere(transform.position + sphere.center, sphere.radius);
            }
        }
    }
}

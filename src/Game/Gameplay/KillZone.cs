/*
 * Kills the enemy standing in its box when a linked interactive object reports that it was
 * activated. Trigger callbacks record which enemy is inside, and a subscription made at
 * initialization receives activation messages from every sender. Each message is checked against
 * the configured activator. If the activator can be opened and is already open, the activation
 * does nothing.
 */
using UnityEngine;

namespace Game.Gameplay
{
    [RequireComponent(typeof(BoxCollider))]
    public class KillZone : BaseBehaviour, IGameplayObject
    {
        [SerializeField] private InteractiveObject m_Activator;

        private GameplayDirector m_Director;

        /// <summary>
        /// Holds one enemy at most: a later entry replaces it, and any enemy's exit clears it, even
        /// an enemy other than the one held.
        /// </summary>
        private Enemy m_EnemyInside;

        private bool m_IsInitialized;

        bool IGameplayObject.IsInitialized => m_IsInitialized;
        GameplayDirector IGameplayObject.GameplayDirector => m_Director;

        void IGameplayObject.Initialize(GameplayDirector director)
        {
            m_Director = director;
            
            // Activations are only handled after the director has initialized this zone.
            Messages.Subscribe(MessageID.InteractiveObject.Activated, this, OnInteractiveObjectActivated);

            m_IsInitialized = true;
        }

        void IGameplayObject.Deinitialize()
        {
            // NOP
        }

        void IGameplayObject.Reset()
        {
        }

        private void OnTriggerEnter(Collider other)
        {
            // Searching the parents lets an enemy's child colliders count as the enemy.
            var enemy = other.GetComponentInParent<Enemy>();
            if (enemy == null) return;
            
            m_EnemyInside = enemy;
        }

        private void OnTriggerExit(Collider other)
        {
            var enemy = other.GetComponentInParent<Enemy>();
            if (enemy == null) return;
            
            m_EnemyInside = null;
        }

        private void OnInteractiveObjectActivated(object sender, object data)
        {
            var target = sender as InteractiveObject;
            if (target == null) return;
            // Only the configured activator counts; activations from any other object are ignored.
            if (target != m_Activator) return;

            var container = m_Activator as OpenableInteractiveObject;
            if (container != null)
            {
                if (container.IsOpen) return;
            }

            // An activation while no enemy is recorded does nothing.
            if (m_EnemyInside != null) m_EnemyInside.Kill();
        }

        private void OnDrawGizmos()
        {
            var box = GetComponent<BoxCollider>();
            Gizmos.color = new Color(255f, 0f, 0f, 0.25f);
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            Gizmos.DrawCube(box.center, box.size);
        }
    }
}

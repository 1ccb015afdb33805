using UnityEngine;

namespace Game.Utils
{
    /// <summary>
    /// Switches the child rigidbodies between animated (kinematic, colliders off) and physics
    /// driven.
    /// </summary>
    public class Ragdoll : MonoBehaviour
    {
        private Rigidbody[] m_Rigidbodies;

        /// <summary>
        /// Collected on first use, so bones added after this component are included.
        /// </summary>
        public Rigidbody[] Rigidbodies => m_Rigidbodies ?? (m_Rigidbodies = GetComponentsInChildren<Rigidbody>(true));

        public void EnableRagdoll(bool enable)
        {
            foreach (var rigidbody in Rigidbodies)
            {
                rigidbody.isKinematic = !enable;

                var collider = rigidbody.GetComponent<Collider>();
                if (collider != null) collider.enabled = enable;
            }
        }
    }
}

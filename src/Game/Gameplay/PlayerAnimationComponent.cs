using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// The player's model animation: stopping it freezes the animator, e.g. while the player hides.
    /// </summary>
    public class PlayerAnimationComponent : BaseBehaviour
    {
        [SerializeField] private bool m_IsEnabledThirdPerson;
        [SerializeField] private Animator m_Animator;

        private bool m_IsStopped;

        /// <summary>
        /// Whether the third-person model is shown along with the first-person one.
        /// </summary>
        public bool IsEnabledThirdPerson => m_IsEnabledThirdPerson;

        public bool IsStopped
        {
            get { return m_IsStopped; }
            set
            {
                m_IsStopped = value;

                // A first-person-only player may have no model animator.
                if (m_Animator == null) return;

                m_Animator.enabled = !value;
            }
        }
    }
}

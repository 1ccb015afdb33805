using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A part of an NPC's body that remembers where it sits so it can be put back after a death.
    /// </summary>
    public class Bodypart : BaseBehaviour
    {
        private Transform m_DefaultParent;
        private Vector3 m_DefaultLocalPosition;
        private Quaternion m_DefaultLocalRotation;

        #region Public Methods

        public virtual void Initialize(NPC npc)
        {
            m_DefaultParent = transform.parent;
            m_DefaultLocalPosition = transform.localPosition;
            m_DefaultLocalRotation = transform.localRotation;
        }

        public virtual void ResetToDefault()
        {
            transform.SetParent(m_DefaultParent);
            transform.localPosition = m_DefaultLocalPosition;
            transform.localRotation = m_DefaultLocalRotation;
        }

        #endregion
    }

    /// <summary>
    /// A body part that comes off as a free rigidbody when the NPC dies in pieces.
    /// </summary>
    public class SeparableBodypart : Bodypart
    {
        private Rigidbody m_Rigidbody;

        #region Public Methods

        public override void Initialize(NPC npc)
        {
            base.Initialize(npc);

            m_Rigidbody = GetComponent<Rigidbody>();
        }

        public override void ResetToDefault()
        {
            base.ResetToDefault();

            m_Rigidbody.isKinematic = true;
        }

        public void Separate()
        {
            transform.SetParent(null);
            m_Rigidbody.isKinematic = false;
        }

        #endregion
    }
}

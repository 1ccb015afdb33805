using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A point of an NPC's body by which another NPC can drag it.
    /// </summary>
    public class DragPoint : BaseBehaviour
    {
        public enum EDragPoint
        {
            Head,
            LeftHand,
            RightHand,
            LeftFoot,
            RightFoot,
        }

        [SerializeField] private EDragPoint m_Type;

        public EDragPoint Type => m_Type;

        public Rigidbody RigidBody => GetComponent<Rigidbody>();
    }
}

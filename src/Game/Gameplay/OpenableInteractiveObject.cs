using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A door or container: each interaction toggles it between open and closed; scares set it
    /// directly.
    /// </summary>
    public class OpenableInteractiveObject : InteractiveObject
    {
        [SerializeField] private bool m_IsOpen;

        public bool IsOpen => m_IsOpen;

        #region Public Methods

        public void ForceOpen()
        {
            m_IsOpen = true;
        }

        public void ForceClose()
        {
            m_IsOpen = false;
        }

        #endregion

        protected override bool OnInteract(Agent agent)
        {
            m_IsOpen = !m_IsOpen;
            return true;
        }
    }
}

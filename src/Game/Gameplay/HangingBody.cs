using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A hanging body whose idle animation plays while the player is near.
    /// </summary>
    public class HangingBody : BaseBehaviour
    {
        private int m_IdleParameter = Animator.StringToHash("Idle");

        #region Public Methods

        public void Idle()
        {
            GetComponentInChildren<Animator>().SetBool(m_IdleParameter, true);
        }

        public void Stop()
        {
            GetComponentInChildren<Animator>().SetBool(m_IdleParameter, false);
        }

        #endregion
    }
}

using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A place the player hides in: the first interaction puts the player inside with the camera on
    /// the camera holder, the next one lets the player out.
    /// </summary>
    public class HidingPlace : InteractiveObject
    {
        [SerializeField] private Transform m_CameraHolder;

        private bool m_IsInUse;

        public Transform CameraHolder => m_CameraHolder;

        #region Public Methods

        public void Use()
        {
            m_IsInUse = true;
        }

        public void Leave()
        {
            m_IsInUse = false;
        }

        #endregion

        protected override bool OnInteract(Agent agent)
        {
            var player = agent as Player;
            // A player hidden in another place is refused.
            if (player == null || (player.IsHidden && player.HidingPlace != this)) return false;

            if (m_IsInUse)
                player.LeaveHidingPlace(this);
            else
                player.UseHidingPlace(this);

            return true;
        }
    }
}

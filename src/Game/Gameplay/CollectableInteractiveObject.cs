using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// An item the player picks up by interacting with it; it is held in the player's item holder
    /// until dropped.
    /// </summary>
    public class CollectableInteractiveObject : InteractiveObject, IPlayerItem
    {
        /// <summary>
        /// Items placed by the spawn system are left out of the tutorial pickup zone.
        /// </summary>
        [SerializeField] private bool m_UseSpawnSystem;

        public bool UseSpawnSystem => m_UseSpawnSystem;

        #region IPlayerItem

        public void Take(Player player)
        {
            transform.SetParent(player.ItemHolder);
            transform.localPosition = Vector3.zero;
        }

        public void Drop(Player player)
        {
            // The item stays where the holder had it.
            transform.SetParent(null);
        }

        #endregion

        protected override bool OnInteract(Agent agent)
        {
            // Only the player can carry items, and not while hidden; the held one is dropped first.
            var player = agent as Player;
            if (player == null || player.IsHidden) return false;

            player.DropItem();
            player.TakeItem(this);
            return true;
        }
    }
}

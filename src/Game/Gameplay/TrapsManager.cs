using System.Collections.Generic;
using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// Keeps the scene's traps in a cache and places them on request.
    /// </summary>
    public class TrapsManager : GameplayManager
    {
        private readonly List<Trap> m_FreeTraps = new List<Trap>();

        /// <summary>
        /// Places a free trap at the position and spawns it; null when every trap is in use.
        /// </summary>
        public Trap SpawnTrap(Vector3 position)
        {
            if (m_FreeTraps.Count == 0) return null;

            var trap = m_FreeTraps[0];
            m_FreeTraps.RemoveAt(0);

            trap.transform.position = position;
            trap.Spawn();

            return trap;
        }

        protected override void OnInitialize(GameplayDirector director)
        {
            base.OnInitialize(director);

            foreach (var trap in FindObjectsOfType<Trap>())
            {
                ((ICacheableObject)trap).ReturnToCache = ReturnToCache;
                // Initialized while still active, so the trap finds its animator.
                trap.Initialize(director);
                trap.SetActive(false);
                m_FreeTraps.Add(trap);
            }
        }

        private void ReturnToCache(ICacheableObject cacheableObject)
        {
            var trap = (Trap)cacheableObject;
            if (!m_FreeTraps.Contains(trap)) m_FreeTraps.Add(trap);
        }
    }
}

using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A place and heading where an agent is spawned.
    /// </summary>
    public class SpawnPoint : BaseBehaviour
    {
    }

    /// <summary>
    /// A spawn point for an NPC of one type.
    /// </summary>
    public class NPCSpawnPoint : SpawnPoint
    {
        [SerializeField] private ENPCType m_Type;

        public ENPCType Type => m_Type;
    }
}

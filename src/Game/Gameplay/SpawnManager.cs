using System.Collections.Generic;
using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// Spawns the scene's player and enemy at their spawn points and hands out the scene's NPCs.
    /// </summary>
    public class SpawnManager : GameplayManager
    {
        [SerializeField] private SpawnPoint m_PlayerSpawnPoint;
        [SerializeField] private SpawnPoint[] m_EnemySpawnPoints;

        private List<NPC> m_NPCs;

        public Player Player { get; private set; }
        public Enemy Enemy { get; private set; }

        #region Public Methods

        public void SpawnAgents()
        {
            Player.Initialize(GameplayDirector);
            Enemy.Initialize(GameplayDirector);

            Player.Spawn(m_PlayerSpawnPoint);
            Enemy.Spawn(m_EnemySpawnPoints[0]);
        }

        public void RespawnAgents()
        {
            DespawnNPCs();
            Player.Spawn(m_PlayerSpawnPoint);
            Enemy.Respawn(m_EnemySpawnPoints[0]);
        }

        public void DespawnAgents()
        {
            DespawnNPCs();

            foreach (Agent agent in new Agent[] { Player, Enemy })
            {
                agent.Despawn();
                agent.Deinitialize();
            }
        }

        /// <summary>
        /// Spawns a free NPC of the point's type there (one not spawned, or done with its script, so a
        /// scare can play again); null when none is free.
        /// </summary>
        public NPC SpawnNPC(NPCSpawnPoint spawnPoint)
        {
            var npc = m_NPCs.Find(obj => obj.Type == spawnPoint.Type && !(obj.IsSpawnedAndReady && obj.IsScriptRunning));
            if (npc == null) return null;

            npc.Initialize(GameplayDirector);
            return npc.Spawn(spawnPoint) as NPC;
        }

        public void TeleportEnemyToFarestSpawnpoint()
        {
            SpawnPoint farest = null;
            float farestDistance = -1f;

            foreach (var spawnPoint in m_EnemySpawnPoints)
            {
                float distance = Vector3.Distance(spawnPoint.Position, Player.Position);
                if (distance <= farestDistance) continue;

                farest = spawnPoint;
                farestDistance = distance;
            }

            Enemy.TeleportTo(farest.Position);
        }

        #endregion

        private void DespawnNPCs()
        {
            foreach (var npc in m_NPCs)
            {
                if (npc.SpawnPoint != null) npc.Despawn();
            }
        }

        protected override void OnInitialize(GameplayDirector director)
        {
            base.OnInitialize(director);

            Player = FindObjectOfType<Player>();
            Enemy = FindObjectOfType<Enemy>();
            m_NPCs = new List<NPC>(FindObjectsOfType<NPC>());
        }
    }
}

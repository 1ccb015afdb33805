using System.Collections.Generic;
using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// Spawns the scene's player and enemy at their spawn points and hands out NPCs made from its NPC prefabs.
    /// </summary>
    public class SpawnManager : GameplayManager
    {
        [SerializeField] private SpawnPoint m_PlayerSpawnPoint;
        [SerializeField] private SpawnPoint[] m_EnemySpawnPoints;
        [SerializeField] private NPC[] m_NPCPrefabs;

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
        /// scare can play again), or one more from that type's prefab; null when there is no such prefab.
        /// </summary>
        public NPC SpawnNPC(NPCSpawnPoint spawnPoint)
        {
            var npc = m_NPCs.Find(obj => obj.Type == spawnPoint.Type && (obj.SpawnPoint == null || (obj.GetComponent<AI.AIScriptCommandManager>() != null && !obj.IsScriptRunning)));
            if (npc == null)
            {
                var prefab = System.Array.Find(m_NPCPrefabs, obj => obj.Type == spawnPoint.Type);
                if (prefab == null) return null;

                npc = CreateNPC(prefab);
            }

            // A reused NPC is despawned first, so it comes back whole.
            if (npc.SpawnPoint != null) npc.Despawn();

            // Active before the first Initialize, which collects only active body parts.
            npc.SetActive(true);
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

        private NPC CreateNPC(NPC prefab)
        {
            var npc = Instantiate(prefab);
            m_NPCs.Add(npc);
            return npc;
        }

        private void OnEnemyReanimated(object sender, object data)
        {
            Enemy.Respawn(m_EnemySpawnPoints[0]);
        }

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
            m_NPCs = new List<NPC>();

            // The NPCs are pre-created from their prefabs, inactive until spawned.
            foreach (var prefab in m_NPCPrefabs)
            {
                for (int i = 0; i < prefab.PreCacheAmount; i++) CreateNPC(prefab);
            }

            // The zombie announces its reanimation so that it is respawned at its spawn point.
            Messages.Subscribe(MessageID.Enemy.Reanimated, this, OnEnemyReanimated);
        }
    }
}

/*
 * Spawns one NPC at each non-null spawn point when activated, and reports itself running while any
 * of those NPCs still has its script running. Once none do, the running check itself calls
 * Deactivate, which clears the list. Expiry of the base timer also ends the running state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Gameplay
{
	public class AIScriptScaryObject : ScaryObject
	{
		public override bool IsRunning
		{
			get { return GetIsRunning(); }
		}

		[SerializeField]
		NPCSpawnPoint[] m_Spawnpoints;
		List<NPC> m_SpawnedNPCs = new List<NPC>( 4 );

		protected override void OnActivate( Collider playerCollider )
		{
			base.OnActivate( playerCollider );

			m_SpawnedNPCs.Clear();
			for (int i = 0; i < m_Spawnpoints.SafeLength(); i++)
			{
				NPCSpawnPoint point = m_Spawnpoints[i];
				if (point == null)
					continue;

				NPC npc = GameplayDirector.SpawnManager.SpawnNPC( point );
				m_SpawnedNPCs.Add( npc );
			}
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();
			m_SpawnedNPCs.Clear();
		}

		bool GetIsRunning()
		{
			if (IsExpired)
				return false;

			if (m_SpawnedNPCs.Count == 0)
				return false;

			int count = m_SpawnedNPCs.Count;
			// Walks the list from the end, and one NPC with a running script is enough to return
			// true.
			while (count-- > 0)
			{
				if (m_SpawnedNPCs[count].IsScriptRunning)
					return true;
			}

			Deactivate();
			return false;

		}
	}
}

/*
 * Gates and schedules scary-object activations. CanActivate requires a live player and a ready
 * object. Sound objects pass with only those checks. Other objects must also be past the cooldown
 * for their activation type and must meet the enemy conditions. Passing starts that type's
 * cooldown. At a randomly rolled interval, the update scans the shuffled object list and activates
 * at most one trigger-less object within range of the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Gameplay
{
	public class ScaryObjectManager : GameplayManager
	{
		/// <summary>
		/// One entry per activation type, built in OnInitialize. NextActivation is the level time
		/// before which objects of that type are refused.
		/// </summary>
		private class Data
		{
			public ScaryObject.EActivationType	Type;
			public float						NextActivation;
			public float						ReuseTime;
		}


		[SerializeField]
		FloatRange			m_ScanInterval;

		float				m_ScanTime;
		List<ScaryObject>	m_ScaryObjects = new List<ScaryObject>( 32 );
		List<Data>			m_ActivationData = new List<Data>( 4 );


		public bool CanActivate( ScaryObject scaryObject )
		{
			Player player = GameplayDirector.Player;
			if (player == null)
				return false;

			if (!player.IsAlive)
				return false;

			if (!scaryObject.IsActivationReady)
				return false;

			if (scaryObject is SoundScaryObject)
				return true;

			float time = Time.timeSinceLevelLoad;
			Data data = m_ActivationData.Find( (obj) => obj.Type == scaryObject.ActivationType );
			if (data.NextActivation > time)
				return false;

			if (!IsEnemyInSafeDistance( scaryObject ))
				return false;

			// With a ReuseTime of 20 and an activation at time 100, that type is blocked until
			// 120. Immediate leaves its time unchanged.
			if (data.Type != ScaryObject.EActivationType.Immediate)
				data.NextActivation = time + data.ReuseTime;

			return true;
		}

		protected override void OnInitialize( GameplayDirector director )
		{
			base.OnInitialize( director );

			m_ScanTime = m_ScanInterval.GetValue();

			foreach (ScaryObject.EActivationType type in Enum.GetValues( typeof(ScaryObject.EActivationType) ))
			{
				Data data = new Data()
				{
					Type		= type,
					ReuseTime	= director.GameSettings.GetScaryObjectReuseTime( type ),
					NextActivation = 0f,
				};
				m_ActivationData.Add( data );
			}	
		}


		protected override void OnStartGameplay()
		{
			base.OnStartGameplay();
			LoadObjects();

			// The object list is rebuilt and reshuffled at each gameplay start.
			m_ScanTime = m_ScanInterval.GetValue();
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			if (GameplayDirector == null)
				return;

			if (!GameplayDirector.IsGameRunning)
				return;

			m_ScanTime -= Time.deltaTime;
			if (m_ScanTime > 0f)
				return;

			// The interval is re-rolled after every scan, so scans are irregular.
			m_ScanTime = m_ScanInterval.GetValue();

			for (int i = 0; i < m_ScaryObjects.SafeCount(); i++)
			{
				var scaryObject = m_ScaryObjects[i];
				if (scaryObject.IsSelfActivation)
					continue;

				if (!scaryObject.IsInRange( GameplayDirector.Player.Position ))
					continue;

				if (!scaryObject.IsActivationReady)
					continue;

				scaryObject.Activate();
				// Only one activation is attempted per scan, and the shuffle decides which
				// eligible object comes first.
				break;
			}
		}

		void LoadObjects()
		{
			m_ScaryObjects.Clear();
			m_ScaryObjects.AddRange( GameplayDirector.ScaryObjects );
			m_ScaryObjects.Shuffle();
		}

		/// <summary>
		/// Passes when the enemy is inactive or dead, or when the object sets no distance or floor
		/// condition. The different-floor check requires a vertical gap of at least 1.6. Clearing
		/// the target and teleporting the enemy happen only once all checks pass.
		/// </summary>
		bool IsEnemyInSafeDistance( ScaryObject scaryObject )
		{
			Enemy enemy = GameplayDirector.SpawnManager.Enemy;
			if (!enemy.isActiveAndEnabled)
				return true;

			if (!enemy.IsAlive)
				return true;

			ScaryObject.EnemyCondition condition = scaryObject.EnemyConditions;
			if ((condition.MinDistance <= 0f) && !condition.IsDifferentFloor)
				return true;

			const float YDELTA = 1.6f;

			Vector3 enemyPosition = enemy.Position;
			Vector3 playerPosition = GameplayDirector.SpawnManager.Player.Position;

			float heightDiff = Mathf.Abs( (enemyPosition - playerPosition).y );
			if (condition.IsDifferentFloor && (heightDiff < YDELTA))
				return false;

			float dist = Vector3.Distance( enemyPosition, GameplayDirector.Player.Position );
			if (dist < condition.MinDistance)
				return false;

			if (condition.CleanTarget)
				enemy.ClearTarget();

			if (condition.TeleportEnemy)
				GameplayDirector.SpawnManager.TeleportEnemyToFarestSpawnpoint();

			return true;
		}
	}
}

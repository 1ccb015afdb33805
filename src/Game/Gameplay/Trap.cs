/*
 * Pooled trap that arms when spawned and times out m_Duration seconds of level time later. The
 * first visible player to enter it is caught once per spawn: movement is disabled, the player is
 * flagged as inside, the animator parameter is set and trap and noise messages are sent.
 * Despawning releases the player and resets the animation over two frames. It then hands the trap
 * back to its cache through the delegate the cache assigns, and raises Despawned.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Game.Gameplay
{
	[RequireComponent(typeof(Collider))]
	public class Trap : BaseBehaviour, IGameplayObject, ICacheableObject, IAttractivePoint
	{
		public Player Victim
		{
			get { return m_Player;	}
		}

		public float DisarmDuration
		{
			get { return m_DisarmDuration; }
		}

		public bool IsActive
		{
			get { return isActiveAndEnabled; }
		}

		[SerializeField]
		float m_Duration = 30f;

		[SerializeField]
		float m_DisarmDuration = 3f;

		[SerializeField]
		string m_TrapID = "trap";

		[SerializeField]
		Sounds m_Sounds;

		float m_EndTime = 0;
		Player m_Player = null;
		GameplayDirector m_Director;
		ReturnToCacheDelegate m_ReturnToCache;

		AudioSource m_AudioSource;
		Animator m_Animator;
		/// <summary>
		/// Hashes for the armed flag and the clip replayed on despawn.
		/// </summary>
		int m_AnimParamID = Animator.StringToHash( "activate" );
		int m_AnimClipID = Animator.StringToHash( "ArmatureAction" );

		bool m_IsInitialized;
		bool m_IsFinished;
		Coroutine m_DespawnCoroutine;
		public Action<Trap> Despawned { get; set; } = null;

		public void Initialize( GameplayDirector director )
		{
			// Both the public and interface initialize paths reach here, so repeat calls are
			// ignored.
			if (m_IsInitialized)
				return;

			m_Director = director;
			m_Animator = GetComponentInChildren<Animator>();
			m_IsInitialized = true;
		}

		public void Spawn()
		{
			m_IsFinished = false;
			m_EndTime = Time.timeSinceLevelLoad + m_Duration;
			SetActive( true );

			PlaySound( m_Sounds.Spawned );
		}

		public void Deactivate()
		{
			PlaySound( m_Sounds.Despawned );
			Despawn();
		}

		/// <summary>
		/// Releases a caught player at once, then restarts the despawn sequence if one is already
		/// under way.
		/// </summary>
		public void Despawn()
		{
			if (m_Player != null)
			{
				m_Player.EnableMovement();
				m_Player.IsInsideTrap = false;
				m_Player = null;
			}

			if (m_DespawnCoroutine != null)
				StopCoroutine( m_DespawnCoroutine );

			m_DespawnCoroutine = StartCoroutine( Despawn_Coroutine() );
		}

		/// <summary>
		/// Clears the armed flag, then a frame later replays the clip from time 0. This leaves the
		/// trap in its starting pose before it returns to the cache.
		/// </summary>
		IEnumerator Despawn_Coroutine()
		{
			m_Animator.SetBool( m_AnimParamID, false );
			yield return null;

			m_Animator.Play( m_AnimClipID, -1, 0f );
			yield return null;

			ReturnToCache();

			if (Despawned != null)
				Despawned( this );

			m_DespawnCoroutine = null;
		}

		public void ReturnToCache()
		{
			SetActive( false );
			m_Player = null;
			m_ReturnToCache( this );
		}

		#region IGameplayObject

		bool IGameplayObject.IsInitialized
		{
			get { return m_IsInitialized; }
		}

		GameplayDirector IGameplayObject.GameplayDirector
		{
			get { return m_Director; }
		}

		void IGameplayObject.Initialize( GameplayDirector director )
		{
			Initialize( director );
		}

		void IGameplayObject.Deinitialize()
		{
		}

		void IGameplayObject.Reset()
		{
		}

		#endregion // IGameplayObject

		#region ICacheableObject

		string ICacheableObject.ID
		{
			get { return m_TrapID; }
		}

		ReturnToCacheDelegate ICacheableObject.ReturnToCache
		{
			set { m_ReturnToCache = value; }
		}

		#endregion // ICacheableObject

		#region IAttractivePoint

		Transform IAttractivePoint.Transform
		{
			get { return transform; }
		}

		#endregion // IAttractivePoint

		void OnTriggerEnter( Collider collider )
		{
			// m_IsFinished limits the trap to one catch per spawn; Spawn resets it.
			if (m_IsFinished)
				return;

			if (!collider.CompareTag( "Player" ))
				return;

			var player = collider.GetComponentInParent<Player>();
			// A hidden player passes through without triggering the trap.
			if (player.IsHidden)
				return;

			m_Player = player;

			PlayAnimation();
			Messages.Send( MessageID.Trap.Triggered, this );

			m_Player.DisableMovement(false);
			m_Player.IsInsideTrap = true;

			Messages.Send( MessageID.Noise.Appeared, this );
			PlaySound( m_Sounds.Triggered );

			m_IsFinished = true;
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			float time = Time.timeSinceLevelLoad;
			if (time < m_EndTime)
				return;

			// Once the end time passes, this stops a running despawn from being restarted every
			// frame.
			if (m_DespawnCoroutine != null)
				return;

			Despawn();
		}

		void PlaySound( AudioClip clip )
		{
			var source = GetAudioSource();
			if (source == null)
				return;

			if (clip == null)
				return;

			m_AudioSource.PlayOneShot( clip );
		}

		/// <summary>
		/// The audio source is looked up once and cached.
		/// </summary>
		AudioSource GetAudioSource()
		{
			if (m_AudioSource != null)
				return m_AudioSource;

			m_AudioSource = GetComponent<AudioSource>();
			return m_AudioSource;
		}

		void PlayAnimation()
		{
			if (m_Animator == null)
				return;

			m_Animator.SetBool( m_AnimParamID, true );
		}

		[Serializable]
		public class Sounds
		{
			public AudioClip Spawned;
			public AudioClip Triggered;
			public AudioClip Despawned;
		}
	}
}

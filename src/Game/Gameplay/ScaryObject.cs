/*
 * Base for scripted scares that activate either through child triggers the player enters or
 * through the manager's periodic scan. Initialization rolls an activation limit and hooks the
 * triggers. Activate passes through the manager's CanActivate, which also calls back into the
 * readiness check. On success it counts the activation, starts the duration timer, runs the
 * subclass hook and fires sound, breathing and camera-shake effects. Subclasses define IsRunning
 * and extend readiness. Readiness requires the component to be enabled, the player camera to face
 * the look-at point, the object not to be running and the activation limit not to be reached.
 */
using System;
using UnityEngine;

namespace Game.Gameplay
{
	public abstract class ScaryObject : BaseBehaviour, IGameplayObject
	{
		/// <summary>
		/// The manager keeps one cooldown per value, and Immediate activations do not start a
		/// cooldown.
		/// </summary>
		public enum EActivationType
		{
			Immediate,
			Often,
			Normal,
			Rare,
		}

		[Serializable]
		public class EnemyCondition
		{
			public bool		IsDifferentFloor;
			public bool		TeleportEnemy;
			public bool		CleanTarget;
			public float	MinDistance;
		}

		[Serializable]
		public class PlayerBreathing
		{
			public float	Duration;
			public float	Delay;
		}

		[Serializable]
		public class PlayerCameraShake
		{
			public float	Duration;
			public float	Delay;
		}

		public abstract bool IsRunning { get; }

		public EActivationType ActivationType
		{
			get { return m_ActivationType; }
		}

		public GameplayDirector GameplayDirector
		{
			get;
			private set;
		}

		public FloatRange Range
		{
			get { return m_Range; }
		}

		public EnemyCondition EnemyConditions
		{
			get { return m_EnemyCondition; }
		}

		/// <summary>
		/// Objects with child triggers activate only from trigger entry, and the manager's scan
		/// skips them.
		/// </summary>
		public bool IsSelfActivation
		{
			get { return m_Triggers.SafeLength() > 0; }
		}

		public bool IsActivationReady
		{
			get { return GetIsActivationReady(); }
		}

		public bool IsExpired
		{
			// Only timed objects can expire: m_RemainingTime counts down from m_Duration to zero or
			// below.
			get { return (m_Duration > 0f) && (m_RemainingTime <= 0f); }
		}

		[SerializeField]
		EActivationType		m_ActivationType;

		[SerializeField]
		EnemyCondition		m_EnemyCondition;

		[Space][SerializeField]
		IntRange			m_Activations;

		[SerializeField]
		float				m_Duration;

		[SerializeField]
		FloatRange			m_Range;

		[Header( "Look At" )][SerializeField]
		Transform		m_LookAt;

		[SerializeField]
		bool			m_IsDirectionOnly;

		[Header( "Sound" )][SerializeField]
		AudioClip		m_ActivationSound;

		[SerializeField]
		float			m_SoundDelay;

		[Header( "Player" )][SerializeField]
		PlayerBreathing	m_Breathing;

		[SerializeField]
		PlayerCameraShake	m_CameraShake;

		int					m_MaxActivations;
		int					m_CurrentActivations;
		float				m_RemainingTime;
		Trigger[]			m_Triggers;


		protected virtual void OnInitialize() { }
		protected virtual void OnDeinitialize() { }
		protected virtual void OnActivate( Collider player ) { }
		protected virtual void OnDeactivate() { }
		protected virtual void OnReset() { }

		protected virtual bool GetIsActivationReady()
		{
			if (!isActiveAndEnabled)
				return false;

			if (!IsLookingAtPoint())
				return false;

			return !IsRunning && (m_CurrentActivations < m_MaxActivations);
		}

		/// <summary>
		/// The optional collider is the player that entered a trigger; scan-driven activations pass
		/// null.
		/// </summary>
		public bool Activate( Collider collider = null )
		{
			if (!GameplayDirector.ScaryManager.CanActivate( this ))
				return false;

			m_CurrentActivations++;
			// Counted down in OnUpdate.
			m_RemainingTime = m_Duration;

			OnActivate( collider );

			var scarySource = GameplayDirector.AudioManager.Scary;
			// Delayed playback sets the clip on the shared scary source, while immediate playback
			// uses a one-shot.
			if (m_SoundDelay <= 0f)
			{
				scarySource.PlayOneShot( m_ActivationSound );
			}
			else
			{
				scarySource.clip = m_ActivationSound;
				scarySource.PlayDelayed( m_SoundDelay );
			}

			// A duration of 0 disables the effect, and a negative one borrows the object's
			// m_Duration. For example, -1 with an m_Duration of 5 breathes for 5 seconds.
			if (m_Breathing.Duration != 0f)
			{
				float duration = m_Breathing.Duration > 0f ? m_Breathing.Duration : m_Duration;
				GameplayDirector.Player.StartBreathing( duration, m_Breathing.Delay );
			}

			if (m_CameraShake.Duration != 0f)
			{
				float duration = m_CameraShake.Duration > 0f ? m_CameraShake.Duration : m_Duration;
				GameplayDirector.Player.StartCameraShake( duration, m_CameraShake.Delay );
			}

			return true;
		}

		/// <summary>
		/// Zeroing the timer makes a timed object read as expired at once.
		/// </summary>
		public void Deactivate()
		{
			m_RemainingTime = 0f;
			OnDeactivate();
		}

		/// <summary>
		/// Distance is measured from this object's Position, and the range test itself belongs to
		/// FloatRange.
		/// </summary>
		public bool IsInRange( Vector3 targetPosition )
		{
			return m_Range.IsInRange( Vector3.Distance( targetPosition, Position ) );
		}

		#region IGameplayObject

		bool IGameplayObject.IsInitialized
		{
			get { return GameplayDirector != null; }
		}

		GameplayDirector IGameplayObject.GameplayDirector
		{
			get { return GameplayDirector; }
		}

		/// <summary>
		/// Triggers are gathered before OnInitialize and hooked after it, so subclass setup runs
		/// before any trigger event can arrive.
		/// </summary>
		void IGameplayObject.Initialize( GameplayDirector director )
		{
			GameplayDirector = director;

			m_Triggers = GetComponentsInChildren<Trigger>();
			m_MaxActivations = m_Activations.GetValue();
			// A rolled limit of 0 means unlimited activations.
			m_MaxActivations = m_MaxActivations != 0 ? m_MaxActivations : Int32.MaxValue;
			m_CurrentActivations = 0;

			OnInitialize();
			RegisterTriggers();
		}

		void IGameplayObject.Reset()
		{
			OnReset();
		}

		void IGameplayObject.Deinitialize()
		{
			OnDeinitialize();
			UnregisterTriggers();
		}

		#endregion // IGameplayObject

		protected override void OnUpdate()
		{
			base.OnUpdate();

			// The timer stops at zero or below. With an m_Duration of 0 it never starts, so such
			// an object never expires.
			if (m_RemainingTime <= 0)
				return;

			m_RemainingTime -= Time.deltaTime;
		}

		/// <summary>
		/// Only player-tagged colliders count, and the trigger records an activation only when
		/// Activate succeeds.
		/// </summary>
		protected virtual void OnTriggerActivatorEnter( Trigger trigger, Collider other )
		{
			if (!other.CompareTag( "Player" ))
				return;

			if (!Activate( other ))
				return;

			trigger.AddActivation();
		}

		void RegisterTriggers()
		{
			for (int i = 0; i < m_Triggers.SafeLength(); i++)
			{
				var trigger = m_Triggers[i];
				trigger.Enter += OnTriggerActivatorEnter;
			}
		}

		void UnregisterTriggers()
		{
			for (int i = 0; i < m_Triggers.SafeLength(); i++)
			{
				var trigger = m_Triggers[i];
				trigger.Enter -= OnTriggerActivatorEnter;
			}
		}

		/// <summary>
		/// Compares flattened camera forward and camera-to-point directions by the cosine of the
		/// angle between them. Normally the cosine must reach 0.7, roughly a 45 degree half angle;
		/// with m_IsDirectionOnly it must reach 0.5, a 60 degree half angle. A point straight to
		/// the side gives a cosine of 0 and blocks activation. With no look-at point the test
		/// passes.
		/// </summary>
		bool IsLookingAtPoint()
		{
			if (m_LookAt == null)
				return true;

			var camera = GameplayDirector.Player.Camera;
			Vector3 cameraPosition = camera.transform.position;
			Vector3 cameraDirection = camera.transform.forward.To2D();

			Vector3 toLookAt = m_LookAt.position.To2D() - cameraPosition.To2D();

			const float HALF_ANGLE = 0.7f;
			const float HALF_ANGLE_DIR = 0.5f;
			float cosAngle = Vector3.Dot( cameraDirection.normalized, toLookAt.normalized );
			bool isLookingAway = cosAngle < (m_IsDirectionOnly ? HALF_ANGLE_DIR : HALF_ANGLE );
			return !isLookingAway;
		}

		void OnDrawGizmos()
		{
			DrawGizmos( new Color( Color.red.r, Color.red.g, Color.red.b, 0.5f ) );
		}

		void OnDrawGizmosSelected()
		{
			DrawGizmos( new Color( Color.magenta.r, Color.magenta.g, Color.magenta.b, 0.8f ) );
		}

		/// <summary>
		/// Range spheres are drawn only for trigger-less objects, the only ones whose range the
		/// scan uses.
		/// </summary>
		void DrawGizmos( Color color )
		{
			Gizmos.color = color;
			Gizmos.DrawIcon( transform.position, "ghost.png", true );

			var count = m_Triggers.SafeLength();
			for (int i = 0; i < count; i++)
			{
				Trigger trigger = m_Triggers[i];
				if (trigger == null)
					continue;

				Gizmos.DrawLine( trigger.Position, Position );
			}

			if (transform == null)
				return;

			if (count == 0)
			{
				Gizmos.DrawWireSphere( transform.position, m_Range.Min );
				Gizmos.DrawWireSphere( transform.position, m_Range.Max );
			}

			if (m_LookAt != null)
				GizmoUtils.DrawArrowForGizmo( Position, m_LookAt.position - Position, 0.25f, 20 );
		}
	}
}

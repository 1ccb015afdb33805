/*
 * Plays a two-clip scare. Each activation takes the next SoundData from a pool that refills from
 * the configured list when empty. It plays the primary clip and starts the secondary at a fraction
 * of the primary's length. The object counts as running until both clips have finished, then a
 * cooldown rolled from m_ReuseTime blocks readiness. Activation, reset and deactivation each stop
 * the audio and any coroutine first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Gameplay
{
	public class SoundScaryObject : ScaryObject
	{
		[Serializable]
		public class SoundData
		{
			public AudioClip	Primary;
			public AudioClip	Secondary;
			[Range( 0f, 1f )]
			public float		MixAt;
		}

		public override bool IsRunning
		{
			get { return m_Coroutine != null; }
		}

		[SerializeField]
		SoundData[]		m_SoundData;

		[SerializeField]
		bool			m_RandomPick;

		[SerializeField]
		FloatRange	m_ReuseTime;

		AudioSource		m_Audio;
		Coroutine		m_Coroutine;
		float			m_ReactivationTime;

		List<SoundData>	m_Available = new List<SoundData>( 16 );

		protected override void OnInitialize()
		{
			base.OnInitialize();
			m_Audio = GetComponent<AudioSource>();
		}

		protected override void OnActivate( Collider playerCollider )
		{
			base.OnActivate( playerCollider );

			ForceStop();
			m_Coroutine = StartCoroutine( PlaySound_Coroutine() );
		}

		protected override void OnReset()
		{
			base.OnReset();
			ForceStop();
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();
			ForceStop();
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			if (m_ReactivationTime <= 0f)
				return;

			m_ReactivationTime -= Time.deltaTime;
		}

		protected override bool GetIsActivationReady()
		{
			if (m_ReactivationTime > 0f)
				return false;

			return base.GetIsActivationReady();
		}

		IEnumerator PlaySound_Coroutine()
		{
			SoundData data = GetNextSound();
			if (data == null)
			{
				// Waiting one frame lets the coroutine handle be stored before ForceStop clears
				// it.
				yield return null;
				ForceStop();
				yield break;
			}

			m_Audio.PlayOneShot( data.Primary );

			// A 4-second primary with MixAt 0.25 starts the secondary at 1 second. The final wait
			// is then max(3, secondary length).
			float secondaryDelay = data.Primary.length * data.MixAt;
			yield return new WaitForSeconds( secondaryDelay );

			m_Audio.PlayOneShot( data.Secondary );

			float remainingTime = Mathf.Max( data.Primary.length - secondaryDelay, data.Secondary != null ? data.Secondary.length : 0f );
			yield return new WaitForSeconds( remainingTime );

			m_ReactivationTime = m_ReuseTime.GetValue();
			m_Coroutine = null;
		}

		/// <summary>
		/// Each entry is used once before the pool refills. Without random picking, the last entry
		/// is taken, so playback runs through the list in reverse.
		/// </summary>
		SoundData GetNextSound()
		{
			if (m_Available.Count == 0)
				m_Available.AddRange( m_SoundData );

			int index = m_RandomPick ? m_Available.GetRandomItemIndex() : m_Available.GetLastItemIndex();
			if (index < 0)
				return null;

			SoundData soundData = m_Available[index];
			m_Available.RemoveAt( index );
			return soundData;
		}

		void ForceStop()
		{
			m_Audio.Stop();

			if (m_Coroutine == null)
				return;

			StopCoroutine( m_Coroutine );
			m_Coroutine = null;

			// Stopping mid-play clears the cooldown, so the object is ready again at once.
			m_ReactivationTime = 0f;
		}
	}
}

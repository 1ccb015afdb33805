/*
 * Drives a chainsaw's audio over an agent's lifetime. Spawn and respawn restart one sound
 * coroutine, which plays a start clip, loops the running clip while the owner is alive, then plays
 * a stop clip. While that coroutine exists, each frame eases the source's volume toward a target
 * that is recomputed once a second from the vertical gap between owner and player. Attacks add a
 * one-shot clip on top of whatever is playing.
 */
using System.Collections;
using UnityEngine;

namespace Game.Gameplay
{
    public class Chainsaw : Weapon
    {
        [System.Serializable]
        public class Sounds
        {
            public AudioClip Start;
            public AudioClip Running;
            public AudioClip Attack;
            public AudioClip Stop;
        }

        [SerializeField] private Sounds m_Sounds;
        [SerializeField] private VolumeData[] m_VolumeData;

        private Coroutine m_Coroutine;
        /// <summary>
        /// Upper limit for every fade, read from the source's volume at initialization.
        /// </summary>
        private float m_VolumeMax;
        private float m_ToVolume;
        private float m_VolumeCheckTime;
        private float m_FadeSpeed = 1f;

        protected override void OnInitialize(Agent agent)
        {
            base.OnInitialize(agent);
            
            // base.OnInitialize must run first, because it is where Audio is fetched.
            m_VolumeMax = Audio.volume;
        }

        protected override void OnAttack()
        {
            base.OnAttack();

            Audio.PlayOneShot(m_Sounds.Attack);
        }
        
        protected override void OnSpawn(Agent agent)
        {
            base.OnSpawn(agent);
            
            StartWeaponSounds();
        }

        protected override void OnRespawn(Agent agent)
        {
            base.OnRespawn(agent);
            
            StartWeaponSounds();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            
            // A null handle means no sound cycle is running, so the volume is left as it is.
            if (m_Coroutine == null) return;

            m_VolumeCheckTime -= Time.deltaTime;

            // m_VolumeCheckTime starts at zero, so the first frame of a cycle computes a target at
            // once; after that a new target is computed each second.
            if (m_VolumeCheckTime < 0f)
            {
                var player = Owner.GameplayDirector.Player;
                // Only the vertical gap counts: an owner 4 units below the player gives a progress
                // of 4, however far apart they are horizontally.
                var progress = Mathf.Abs((Owner.Position - player.Position).y);

                m_ToVolume = VolumeData.GetVolume(progress, m_VolumeMax, m_VolumeData);
                m_VolumeCheckTime = 1f;
            }

            FadeToVolume(m_ToVolume);
        }

        private void FadeToVolume(float toVolume)
        {
            if (toVolume == Audio.volume) return;

            // Each frame moves the volume a fixed step toward the target. With m_FadeSpeed 1 and a
            // 0.02 s frame the step is 0.02, so a fade from 0.2 to 0.8 takes 30 frames, and the
            // clamp keeps the volume between 0 and m_VolumeMax.
            var sign = toVolume > Audio.volume ? 1f : -1f;
            Audio.volume = Mathf.Clamp(Audio.volume + m_FadeSpeed * Time.deltaTime * sign, 0f, m_VolumeMax);
        }

        /// <summary>
        /// Plays Start and waits one second, waits for the owner to be alive, loops Running while
        /// alive, then plays Stop and halts the source once that clip has ended.
        /// </summary>
        private IEnumerator Sounds_Coroutine()
        {
            PlaySound(m_Sounds.Start);
            yield return new WaitForSeconds(1f);

            while (!Owner.IsAlive) yield return null;

            PlaySound(m_Sounds.Running, true);
            while (Owner.IsAlive) yield return null;

            PlaySound(m_Sounds.Stop, false);
            yield return new WaitForSeconds(m_Sounds.Stop.length);
            
            Audio.Stop();

            // Clearing the handle makes OnUpdate stop fading until the next spawn or respawn.
            m_Coroutine = null;
        }

        private void StartWeaponSounds()
        {
            // The old cycle is stopped first, so a respawn never leaves two coroutines driving the
            // same source.
            if (m_Coroutine != null)
                StopCoroutine(m_Coroutine);

            m_Coroutine = StartCoroutine(Sounds_Coroutine());
        }
    }
}

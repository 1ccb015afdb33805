using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// The cutting effect of a chainsaw blade, shown with its looping sound while the blade touches
    /// an NPC.
    /// </summary>
    public class NPCChainSaw : BaseBehaviour
    {
        [SerializeField] private GameObject m_Effect;

        /// <summary>
        /// Its own source, so the cutting sound does not replace the chainsaw's engine sound.
        /// </summary>
        [SerializeField] private AudioSource m_Audio;

        #region Public Methods

        public void StartEffect()
        {
            m_Effect.SetActive(true);

            if (m_Audio == null) return;

            m_Audio.loop = true;
            m_Audio.Play();
        }

        public void StopEffect()
        {
            m_Effect.SetActive(false);

            if (m_Audio == null) return;

            m_Audio.Stop();
        }

        #endregion
    }
}

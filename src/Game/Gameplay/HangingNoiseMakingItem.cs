using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A hanging item that rattles when a scare swings it; the noise draws the enemy to it.
    /// </summary>
    public class HangingNoiseMakingItem : BaseBehaviour, IAttractivePoint
    {
        [SerializeField] private SoundData m_Sounds;

        #region IAttractivePoint

        Transform IAttractivePoint.Transform => transform;

        #endregion

        #region Public Methods

        /// <summary>
        /// Makes the noise whatever touched the item.
        /// </summary>
        public void ForceActivation(Collider activator)
        {
            GetComponent<AudioSource>().PlayOneShot(m_Sounds.GetRandomClip());

            Messages.Send(MessageID.Noise.Appeared, this);
        }

        #endregion
    }
}

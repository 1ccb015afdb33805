using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A one-shot effect: shows its effect objects and plays its sound.
    /// </summary>
    public class GameplayEffect : BaseBehaviour
    {
        [SerializeField] private GameObject[] m_Effects;

        #region Public Methods

        public void Activate()
        {
            for (int i = 0; i < m_Effects.SafeLength(); i++)
            {
                m_Effects[i].SetActive(true);
            }

            var audio = GetComponent<AudioSource>();
            if (audio == null) return;

            audio.Play();
        }

        #endregion
    }
}

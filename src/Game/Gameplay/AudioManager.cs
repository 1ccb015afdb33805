using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// The scene's shared audio sources: the player's breathing and the scare sounds.
    /// </summary>
    public class AudioManager : BaseBehaviour
    {
        [SerializeField] private AudioSource m_Breath;
        [SerializeField] private AudioSource m_Scary;

        public AudioSource Breath => m_Breath;
        public AudioSource Scary => m_Scary;
    }
}

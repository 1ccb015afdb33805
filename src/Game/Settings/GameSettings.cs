using System;
using Game.Gameplay;
using UnityEngine;

namespace Game.Settings
{
    [Serializable]
    public class PlayerSettings
    {
        public float WalkSpeed = 3f;
        public float CrouchSpeed = 1.5f;
    }

    [Serializable]
    public class InteractiveObjectSettings
    {
        public float InteractiveDistance = 2f;
        public float ScanDistance = 4f;
        public float PickupZoneDistance = 1.5f;
    }

    [Serializable]
    public class DificultySettings
    {
        public float EnemyRespawnTime = 10f;
    }

    /// <summary>
    /// Tuning shared by the gameplay: player speeds, interaction distances, scare reuse times and
    /// difficulty.
    /// </summary>
    public class GameSettings : ScriptableObject
    {
        [SerializeField] private PlayerSettings m_Player = new PlayerSettings();
        [SerializeField] private InteractiveObjectSettings m_InteractiveObjects = new InteractiveObjectSettings();
        [SerializeField] private DificultySettings m_Difficulty = new DificultySettings();

        /// <summary>
        /// Seconds between two scares of one activation type, indexed by the type.
        /// </summary>
        [SerializeField] private float[] m_ScaryObjectReuseTimes = { 0f, 15f, 30f, 60f };

        public PlayerSettings Player => m_Player;
        public InteractiveObjectSettings InteractiveObjects => m_InteractiveObjects;
        public DificultySettings Difficulty => m_Difficulty;

        public float GetScaryObjectReuseTime(ScaryObject.EActivationType type)
        {
            return m_ScaryObjectReuseTimes[(int)type];
        }
    }
}

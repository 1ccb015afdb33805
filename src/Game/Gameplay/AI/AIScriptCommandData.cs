using System;
using UnityEngine;

namespace Game.Gameplay.AI
{
    public enum ECommandType
    {
        ActivateObject,
        AddForce,
    }

    /// <summary>
    /// One step of an NPC script, as set in the scene; the type picks the command that runs it.
    /// </summary>
    [Serializable]
    public class AIScriptCommandData
    {
        public ECommandType Type;

        /// <summary>
        /// Seconds the command runs; a negative value never ends by time.
        /// </summary>
        public float Duration;

        public AudioClip Sound;
        public bool Is3DSound;

        /// <summary>
        /// The object an activate command switches on.
        /// </summary>
        public GameObject GameObject;

        /// <summary>
        /// The point an add-force command pushes the body toward, with Speed as the impulse.
        /// </summary>
        public Transform Destination;
        public float Speed;
        public DragPoint.EDragPoint DragPoint;
    }
}

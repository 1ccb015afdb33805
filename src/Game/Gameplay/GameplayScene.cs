/*
 * Holds the scene's InputController reference, which the director exposes through its Scene
 * property.
 */
using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// The scene's controls.
    /// </summary>
    public class GameplayScene : BaseBehaviour
    {
        [SerializeField] private InputController m_InputController;

        public InputController InputController => m_InputController;
    }
}

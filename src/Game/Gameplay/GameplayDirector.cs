using System.Collections.Generic;
using Game.Settings;
using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// The scene's director and the game's start: it initializes the managers, the gameplay objects
    /// and both agents, spawns the agents and runs the game.
    /// </summary>
    public class GameplayDirector : BaseBehaviour
    {
        [SerializeField] private GameSettings m_GameSettings;
        [SerializeField] private GameplayScene m_Scene;
        [SerializeField] private bool m_IsTutorial;

        private GameplayManager[] m_Managers;
        private List<IGameplayObject> m_GameplayObjects;

        public bool IsGameRunning { get; private set; }
        public bool IsTutorial => m_IsTutorial;

        /// <summary>
        /// True in a tutorial until the player leaves the tutorial zone.
        /// </summary>
        public bool WaitForTutorial { get; private set; }

        public GameSettings GameSettings => m_GameSettings;
        public DificultySettings Difficulty => m_GameSettings.Difficulty;
        public GameplayScene Scene => m_Scene;
        public InputController InputController => m_Scene.InputController;
        public AudioManager AudioManager { get; private set; }
        public SpawnManager SpawnManager { get; private set; }
        public TrapsManager TrapsManager { get; private set; }
        public ScaryObjectManager ScaryManager { get; private set; }
        public Player Player => SpawnManager.Player;
        public List<InteractiveObject> InteractiveObjects { get; private set; }
        public List<ScaryObject> ScaryObjects { get; private set; }

        #region Public Methods

        /// <summary>
        /// Spawns the player again, respawns the enemy, despawns the NPCs and resets every gameplay
        /// object.
        /// </summary>
        public void Restart()
        {
            SpawnManager.RespawnAgents();
            // A paralysis turned both controls off.
            InputController.EnableMovementControl(true, true);
            InputController.EnableLookControl(true);

            foreach (var gameplayObject in m_GameplayObjects)
            {
                gameplayObject.Reset();
            }
        }

        #endregion

        #region Private Methods

        private void Start()
        {
            // Collected before the managers run, so objects a manager deactivates (cached traps)
            // are still initialized.
            m_GameplayObjects = new List<IGameplayObject>(FindObjectsOfType<IGameplayObject>());
            InteractiveObjects = new List<InteractiveObject>(FindObjectsOfType<InteractiveObject>());
            ScaryObjects = new List<ScaryObject>(FindObjectsOfType<ScaryObject>());

            m_Managers = GetComponentsInChildren<GameplayManager>(true);
            AudioManager = GetComponentInChildren<AudioManager>(true);
            SpawnManager = GetComponentInChildren<SpawnManager>(true);
            TrapsManager = GetComponentInChildren<TrapsManager>(true);
            ScaryManager = GetComponentInChildren<ScaryObjectManager>(true);

            WaitForTutorial = m_IsTutorial;
            Messages.Subscribe(MessageID.Tutorial.ZoneExit, this, OnTutorialZoneExit);

            foreach (var manager in m_Managers)
            {
                manager.Initialize(this);
            }

            foreach (var gameplayObject in m_GameplayObjects)
            {
                gameplayObject.Initialize(this);
            }

            SpawnManager.SpawnAgents();

            IsGameRunning = true;

            foreach (var manager in m_Managers)
            {
                manager.StartGameplay();
            }
        }

        private void OnDestroy()
        {
            IsGameRunning = false;

            // The child managers are destroyed first and already count as null, so the guard is
            // whether Start ran.
            if (m_GameplayObjects == null) return;

            SpawnManager.DespawnAgents();

            foreach (var gameplayObject in m_GameplayObjects)
            {
                gameplayObject.Deinitialize();
            }
        }

        private void OnTutorialZoneExit(object sender, object data)
        {
            WaitForTutorial = false;
        }

        #endregion
    }
}

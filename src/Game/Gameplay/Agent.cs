/*
 * Base for spawnable characters that a GameplayDirector drives through a fixed lifecycle.
 * Initialize runs once: it caches the Unity components and collects every IAgentComponent in the
 * hierarchy. Spawn, Respawn and Despawn first pass the agent to each cached component and then
 * call a protected virtual hook that subclasses override. The public action methods (TakeDamage,
 * Attack, Taunt, Kill) only forward to their hooks, and Kill adds the alive check and the death
 * sound. Initialize must run before Spawn, because the component list is empty until then.
 */
using Game.Utils;
using UnityEngine;

namespace Game.Gameplay
{
    public abstract class Agent : BaseBehaviour
    {
        /// <summary>
        /// Supplies the random clip for PlayDeathSound. That clip plays through Audio, so a
        /// non-silent Kill needs both this field and an AudioSource.
        /// </summary>
        [SerializeField]
        private SoundData m_DeathSounds;

        public bool IsInitialized { get; private set; }

        public GameplayDirector GameplayDirector { get; private set; }

        public SpawnPoint SpawnPoint { get; private set; }

        /// <summary>
        /// Zero or negative health counts as dead, which makes Kill ignore repeat calls.
        /// </summary>
        public bool IsAlive => Health > 0;

        /// <summary>
        /// Agent is spawned and game is running
        /// </summary>
        public bool IsSpawnedAndReady => GetIsSpawnedAndReady();

        public Animator Animator { get; private set; }

        public UnityEngine.AI.NavMeshAgent NavMeshAgent { get; private set; }

        public AudioSource Audio { get; private set; }

        public Ragdoll Ragdoll { get; private set; }

        /// <summary>
        /// Defaults to 0; Enemy and NPC override it.
        /// </summary>
        public virtual float Speed => 0f;

        public abstract float Health { get; }

        /// <summary>
        /// Exposes the same list instance that Initialize fills, so subclasses can search it, as
        /// Enemy does for its Weapon.
        /// </summary>
        protected System.Collections.Generic.List<IAgentComponent> Components => m_Components;

        /// <summary>
        /// Becomes true only after every spawn step has finished, and false at the end of Despawn.
        /// Respawn leaves it unchanged.
        /// </summary>
        protected bool IsSpawned { get; private set; }

        private System.Collections.Generic.List<IAgentComponent> m_Components = new System.Collections.Generic.List<IAgentComponent>();

        #region Protected Methods

        /// <summary>
        /// Spawn calls this before reactivating the object and before any component spawns, so
        /// overrides can restore state first.
        /// </summary>
        protected virtual void ResetAgent() { }

        /// <summary>
        /// Called when the agent is initialized
        /// </summary>
        protected virtual void OnInitialized() { }

        /// <summary>
        /// Agent takes damage
        /// </summary>
        protected virtual void OnTakeDamage(float damage) { }

        /// <summary>
        /// Agent performs attack
        /// </summary>
        protected virtual void OnAttack() { }

        /// <summary>
        /// Agent performs taunt
        /// </summary>
        protected virtual void OnTaunt(int type) { }

        /// <summary>
        /// Agent is respawned 
        /// </summary>
        protected virtual void OnRespawn(SpawnPoint spawnPoint) { }

        /// <summary>
        /// Agent is despawned
        /// </summary>
        protected virtual void OnDespawn() { }

        /// <summary>
        /// Agent is killed
        /// </summary>
        protected virtual void OnKill(bool useRagdoll, bool removeBodyParts) { }

        /// <summary>
        /// Agent is spawned
        /// </summary>
        protected virtual void OnSpawn(SpawnPoint spawnPoint)
        {
            // The agent faces along the spawn point's Forward vector.
            this.transform.SetPositionAndRotation(spawnPoint.Position, Quaternion.LookRotation(spawnPoint.Forward));
            this.SetActive(true);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize agent
        /// </summary>
        public void Initialize(GameplayDirector director)
        {
            // Repeat calls do nothing, so components are initialized once and the director from
            // the first call is kept.
            if (IsInitialized) return;

            GameplayDirector = director;

            // Each lookup happens only here and yields null when the component is missing.
            // EnableRagdoll and DisableRagdoll use Animator whenever a Ragdoll exists.
            Audio       = GetComponent<AudioSource>();
            Animator    = GetComponent<Animator>();
            NavMeshAgent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            Ragdoll     = GetComponentInChildren<Ragdoll>();

            InitializeAgentComponents();

            // The flag is set before OnInitialized, so overrides already see it true and can query
            // a filled Components list.
            IsInitialized = true;

            OnInitialized();
        }

        /// <summary>
        /// Deinitialize agent
        /// </summary>
        public void Deinitialize()
        {
            // Only the cached components are notified. The cached references and IsInitialized are
            // left as they are.
            foreach(var component in m_Components)
            {
                component.Deinitialize(this);
            }
        }

        /// <summary>
        /// Spawn agent on given spawn point
        /// </summary>
        public Agent Spawn(SpawnPoint spawnPoint)
        {
            // SpawnPoint is stored first so components and OnSpawn overrides can read it.
            SpawnPoint = spawnPoint;

            ResetAgent();

            SetActive(true);

            foreach(var component in m_Components)
            {
                component.Spawn(this);
            }

            OnSpawn(spawnPoint);

            // Set last, so IsSpawnedAndReady stays false while components and OnSpawn are still
            // running.
            IsSpawned = true;

            return this;
        }

        /// <summary>
        /// Respawn  agent at given spawn point
        /// </summary>
        public void Respawn(SpawnPoint spawnPoint)
        {
            // Unlike Spawn, this does not call ResetAgent or update SpawnPoint. Subclasses do
            // their own resetting in OnRespawn.
            foreach(var component in m_Components)
            {
                component.Respawn(this);
            }

            OnRespawn(spawnPoint);
        }

        /// <summary>
        /// Despawn agent
        /// </summary>
        public void Despawn()
        {
            SpawnPoint = null;

            foreach(var component in m_Components)
            {
                component.Despawn(this);
            }

            // The ragdoll is turned off before OnDespawn, which re-enables the Animator for the
            // next use.
            DisableRagdoll();

            OnDespawn();

            IsSpawned = false;
        }

        /// <summary>
        /// Give damage to agent
        /// </summary>
        public void TakeDamage(float damage)
        {
            OnTakeDamage(damage);
        }

        /// <summary>
        /// Tell the agent attack
        /// </summary>
        public void Attack()
        {
            OnAttack();
        }

        /// <summary>
        /// Tell agent taunt
        /// </summary>
        public void Taunt(int type)
        {
            OnTaunt(type);
        }

        /// <summary>
        /// Kill the agent
        /// </summary>
        public void Kill(bool useRagdoll, bool removeBodyParts = false, bool isSilent = false)
        {
            // Dead agents return here, so a second Kill plays no sound and never reaches OnKill.
            if (!IsAlive) return;

            if (!isSilent)
            {
                PlayDeathSound();
            }

            OnKill(useRagdoll, removeBodyParts);
        }

        /// <summary>
        /// Activate agent ragdoll
        /// </summary>
        public void EnableRagdoll()
        {
            if (Ragdoll == null) return;

            Ragdoll.EnableRagdoll(true);
            // The Animator is disabled so it no longer overrides the bone transforms that the
            // physics ragdoll now moves.
            Animator.enabled = false;
        }

        /// <summary>
        /// Disable agent ragdol
        /// </summary>
        public void DisableRagdoll()
        {
            if (Ragdoll == null) return;

            Ragdoll.EnableRagdoll(false);
            Animator.enabled = true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Find, initialize and cache all agent components
        /// </summary>
        private void InitializeAgentComponents()
        {
            // Searches inactive children and the agent's own object too, and fills m_Components,
            // the list that every lifecycle loop iterates.
            GetComponentsInChildren(true, m_Components);

            foreach (var component in m_Components)
            {
                component.Initialize(this);
            }
        }

        private bool GetIsSpawnedAndReady()
        {
            // Ready means a director is set, that director reports a running game, and Spawn has
            // completed.
            return GameplayDirector != null
                && GameplayDirector.IsGameRunning
                && IsSpawned;
        }

        private void PlayDeathSound()
        {
            var clip = m_DeathSounds.GetRandomClip();
            Audio.PlayOneShot(clip);
        }

        private void OnDrawGizmos()
        {
            // Draws the facing arrow one unit above the pivot.
            GizmoUtils.DrawArrowForGizmo(transform.position + Vector3.up, transform.forward);
        }

        #endregion
    }
}

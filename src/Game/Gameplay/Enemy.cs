/*
 * Enemy agent whose health, speed and death are held by an HDK_AIZombieStateMachine. Automatic
 * off-mesh link traversal is turned off, so OnUpdate starts one coroutine per link: it crosses
 * open doors, tries to open closed ones, and otherwise waits. Spawn and respawn snap the enemy
 * onto the NavMesh through TeleportTo. Noise messages become audio threats for the state machine.
 */
using Game.Gameplay.AI;
using UnityEngine;

namespace Game.Gameplay
{
    public class Enemy : Agent
    {
        [SerializeField]
        private Transform m_LookAt;

        #region Properties

        /// <summary>
        /// Returns the serialized m_LookAt transform.
        /// </summary>
        public Transform LookAt => m_LookAt;

        public Weapon Weapon { get; private set; }

        public override float Speed => m_AIStateMachine.speed;

        #endregion

        /// <summary>
        /// Assigned in OnInitialized. Speed, Health, Kill and ClearTarget all read it, so they need
        /// Initialize to have run first.
        /// </summary>
        private HDK_AIZombieStateMachine m_AIStateMachine;
        /// <summary>
        /// Non-null while a link traversal runs. OnUpdate checks it to keep to one coroutine, and
        /// TeleportTo stops and clears it.
        /// </summary>
        private Coroutine                m_OffMeshLinkCoroutine;

        #region Public Methods

        /// <summary>
        /// Stops enemy
        /// </summary>
        public void Stop()
        {
            // Does nothing when the NavMeshAgent component or its object is inactive.
            if (!NavMeshAgent.isActiveAndEnabled) return;

            NavMeshAgent.isStopped = true;
        }

        /// <summary>
        /// Resume enemy
        /// </summary>
        public void Resume()
        {
            if (!NavMeshAgent.isActiveAndEnabled) return;

            NavMeshAgent.isStopped = false;
        }

        /// <summary>
        /// Teleport to given position
        /// </summary>
        public void TeleportTo(Vector3 position)
        {
            // Targets and threats are dropped first so the AI does not resume its old chase from
            // the new spot.
            ClearTarget();

            // A pending link is finished and its coroutine stopped, so OnUpdate does not resume
            // crossing the old link after the warp.
            if (NavMeshAgent.isOnOffMeshLink)
            {
                if (m_OffMeshLinkCoroutine != null)
                {
                    StopCoroutine(m_OffMeshLinkCoroutine);
                    m_OffMeshLinkCoroutine = null;
                }

                NavMeshAgent.CompleteOffMeshLink();
            }

            // Looks for NavMesh within 1.5 units on the agent's own areas. If none is found, the
            // enemy stays where it is, though its targets are already cleared.
            if (!UnityEngine.AI.NavMesh.SamplePosition(position, out UnityEngine.AI.NavMeshHit navMeshHit, 1.5f, NavMeshAgent.areaMask))
            {
                return;
            }

            NavMeshAgent.Warp(navMeshHit.position);
            // Warp moves the agent, and setting the transform as well keeps the GameObject in the
            // same place.
            NavMeshAgent.transform.position = navMeshHit.position;

            //in case of the center of the agent is not on the NavMesh
            //pathStatus always shows PathPartial so set update enabled -> false -> true
            this.NavMeshAgent.enabled = false;
            this.NavMeshAgent.enabled = true;
        }

        /// <summary>
        /// Kills through the state machine. Agent's Kill path, with its death sound and OnKill, is
        /// not used here.
        /// </summary>
        public void Kill()
        {
            m_AIStateMachine.Kill();
        }

        public void ClearTarget()
        {
            m_AIStateMachine.ClearTarget();
            m_AIStateMachine.AudioThreat.Clear();
            m_AIStateMachine.VisualThreat.Clear();
            m_AIStateMachine.ClearState();
        }

        #endregion

        public override float Health => m_AIStateMachine.health;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            m_AIStateMachine = GetComponent<HDK_AIZombieStateMachine>();

            // With automatic traversal off, the agent halts at each link with isOnOffMeshLink set,
            // and OnUpdate handles the crossing.
            NavMeshAgent.autoTraverseOffMeshLink = false;

            // Null when no Weapon is among the components; OnAttack checks for that.
            Weapon = Components.Find(obj => obj is Weapon) as Weapon;

            // Subscribe for events
            Messages.Subscribe(MessageID.Noise.Appeared, this, OnNoiseAppeared);
        }

        protected override void OnSpawn(SpawnPoint spawnPoint)
        {
            base.OnSpawn(spawnPoint);
            // The base places and activates the transform, then TeleportTo moves it onto the
            // NavMesh and clears AI targets.
            TeleportTo(spawnPoint.Position);
        }

        protected override void OnRespawn(SpawnPoint spawnPoint)
        {
            base.OnRespawn(spawnPoint);
            // Agent.OnRespawn does nothing, so this teleport is the whole respawn move.
            TeleportTo(spawnPoint.Position);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (!NavMeshAgent.isOnOffMeshLink) 
                return;

            // A traversal coroutine is already running, so none is started.
            if (m_OffMeshLinkCoroutine != null) 
                return;
            
            m_OffMeshLinkCoroutine = StartCoroutine(TraverseOffMeshLink_Coroutine());
        }

        protected override void OnAttack()
        {
            base.OnAttack();

            if (Weapon == null) return;

            Weapon.Attack();
        }

        protected override void OnTaunt(int type)
        {
            base.OnTaunt(type);

            // The taunt type is ignored, and any taunt becomes an attack through Attack and
            // OnAttack.
            Attack();
        }

        #region Private Methods

        private void OnNoiseAppeared(object sender, object data)
        {
            // The sender is read as an IAttractivePoint; data is not used.
            var noise = sender as IAttractivePoint;
            var collider = noise.Transform.GetComponent<Collider>();

            Vector3 position = noise.Transform.position;

            // The noise point snaps to NavMesh within 2 units, or the raw position is kept. For
            // example, a noise 1 unit above the floor is moved down to the floor before the
            // distance is measured.
            if (UnityEngine.AI.NavMesh.SamplePosition(position, out var navMeshHit, 2.0f, NavMeshAgent.areaMask))
            {
                position = navMeshHit.position;
            }

            float distance = Vector3.Distance(this.Position, position);

            m_AIStateMachine.AudioThreat.Set(AITargetType.Audio, collider, position, distance);
        }

        private System.Collections.IEnumerator TraverseOffMeshLink_Coroutine()
        {
            // The link data is captured once, at the start, and is the data later passed to the
            // traversal.
            var offMeshLinkData = this.NavMeshAgent.currentOffMeshLinkData;
            var openable = offMeshLinkData.offMeshLink.GetComponentInChildren<OpenableInteractiveObject>();

            // If the link has no usable or open door, the field is cleared a frame later and the
            // agent stays waiting on the link. OnUpdate retries then.
            if (openable == null || !(openable.IsUsableByAI || openable.IsOpen))
            {
                yield return null;
                m_OffMeshLinkCoroutine = null;
            }
            else
            {
                if (openable.IsOpen)
                {
                    yield return TraverseOffMeshLink(offMeshLinkData);
                }
                else
                {
                    // After a successful Interact, the coroutine waits one second before crossing.
                    // When Interact fails, it behaves like a blocked link.
                    if (openable.Interact(this))
                    {
                        yield return new WaitForSeconds(1f);
                        yield return TraverseOffMeshLink(offMeshLinkData);
                    }
                    else
                    {
                        yield return null;
                        m_OffMeshLinkCoroutine = null;
                    }
                }
            }
        }

        private System.Collections.IEnumerator TraverseOffMeshLink(UnityEngine.AI.OffMeshLinkData data)
        {
            yield return AIUtils.TraverseOffMeshLink(this, data);
            // Clears the field only after the shared traversal finishes, so OnUpdate will not
            // start a second one meanwhile.
            m_OffMeshLinkCoroutine = null;
        }

        private void OnDrawGizmos()
        {
            // NavMeshAgent is null until Initialize has run.
            if (this.NavMeshAgent == null) return;

            Gizmos.color = Color.red;
            var transform = this.NavMeshAgent.transform;
            Gizmos.DrawLine(transform.position + Vector3.up, transform.position + transform.forward * 2);
        }

        #endregion
    }
}

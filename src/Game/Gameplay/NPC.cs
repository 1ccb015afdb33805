/*
 * Non-player character with its own health value, body parts that can reset or separate, drag
 * points with an optional dragger, and a looping sound while spawned. Like Enemy, it crosses
 * off-mesh links from OnUpdate through a coroutine, but it crosses as soon as Interact opens a
 * door, with no wait. Spawn resets it through ResetAgent and Respawn resets it in OnRespawn, and
 * both move it onto the NavMesh. Kill either plays a death animation or switches to the ragdoll
 * and may detach body parts. Animator IK places both hands at one point in front of the chest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Gameplay
{
    public class NPC : Agent
    {
        #region Serialized Fields

        /// <summary>
        /// RefillHealth copies this into m_Health on spawn (through ResetAgent) and on respawn.
        /// </summary>
        [SerializeField]
        private float m_MaxHealth = 1.0f;

        [SerializeField]
        private ENPCType m_NPCType;

        [SerializeField]
        private GameplayEffect m_HitEffect;

        /// <summary>
        /// Started on spawn when assigned, stopped on despawn.
        /// </summary>
        [SerializeField]
        private AudioClip m_LoopSound;

        /// <summary>
        /// How many instances the SpawnManager pre-creates from this prefab.
        /// </summary>
        [SerializeField]
        private int m_PreCacheAmount = 1;

        #endregion

        #region Properties

        public ENPCType Type => m_NPCType;

        /// <summary>
        /// False when no AIScriptCommandManager is on the object.
        /// </summary>
        public bool IsScriptRunning => m_ScriptManager != null && m_ScriptManager.IsRunning;

        public int PreCacheAmount => m_PreCacheAmount;

        public DragPoint[] DragPoints { get; private set; }

        /// <summary>
        /// Gives the configured NavMeshAgent speed, not the measured velocity, and 0 while stopped.
        /// </summary>
        public override float Speed => NavMeshAgent.isStopped ? 0f : NavMeshAgent.speed;

        #endregion

        private float                               m_Health;
        private float                               m_EffectTime;
        private Coroutine                           m_OffMeshLinkCoroutine;
        /// <summary>
        /// Holds only the parts that were active at Initialize, because inactive ones are excluded
        /// there.
        /// </summary>
        private Bodypart[]                          m_BodyParts;
        private AI.AIScriptCommandManager           m_ScriptManager;
        private RigidbodyDragger                    m_Dragger;

        #region Public Methods

        public void StartDragClosestNPC(DragPoint.EDragPoint dragType)
        {
            // Without a RigidbodyDragger in the hierarchy, dragging calls do nothing.
            if (m_Dragger == null) return;

            m_Dragger.StartDragClosestNPC(dragType);
        }

        public void StopDragNPC()
        {
            if (m_Dragger == null) return;

            m_Dragger.StopDrag();
        }

        public DragPoint GetDragPoint(DragPoint.EDragPoint type)
        {
            // Returns the first non-null drag point of the requested type, or null when none
            // matches.
            for (int i = 0; i < DragPoints.SafeLength(); i++)
            {
                var dragPoint = DragPoints[i];
                if (dragPoint == null) continue;

                if (dragPoint.Type == type)
                    return dragPoint;
            }

            return null;
        }

        #endregion

        public override float Health => m_Health;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            m_BodyParts         = GetComponentsInChildren<Bodypart>(false);
            m_ScriptManager     = GetComponent<AI.AIScriptCommandManager>();
            DragPoints = GetComponentsInChildren<DragPoint>();
            m_Dragger = GetComponentInChildren<RigidbodyDragger>();

            InitializeBodyParts();

            // The agent stops at links for the coroutine to handle, while ordinary movement still
            // drives the transform position and rotation.
            NavMeshAgent.autoTraverseOffMeshLink = false;
            NavMeshAgent.updatePosition = true;
            NavMeshAgent.updateRotation = true;
        }

        protected override void OnSpawn(SpawnPoint spawnPoint)
        {
            base.OnSpawn(spawnPoint);
            TeleportTo(spawnPoint.Position);
            // The loop sound starts only after the NPC is on the NavMesh.
            StartLoopSound();
        }

        protected override void OnRespawn(SpawnPoint spawnPoint)
        {
            base.OnRespawn(spawnPoint);
            // Respawn bypasses ResetAgent, so this repeats its ragdoll and health steps and also
            // restores the body parts before the teleport.
            ResetBodyparts();
            DisableRagdoll();
            RefillHealth();
            TeleportTo(spawnPoint.Position);
        }

        protected override void OnDespawn()
        {
            base.OnDespawn();
            // Agent.Despawn has already disabled the ragdoll by the time this runs.
            ResetBodyparts();
            StopLoopSound();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            // Nothing happens before Initialize or on an object without a NavMeshAgent.
            if (NavMeshAgent == null) return;

            if (!NavMeshAgent.isOnOffMeshLink) return;

            if (m_OffMeshLinkCoroutine != null) return;
            
            m_OffMeshLinkCoroutine = StartCoroutine(TraverseOffMeshLink_Coroutine());
        }

        protected override void ResetAgent()
        {
            base.ResetAgent();

            DisableRagdoll();
            // Spawn calls this before activation, so every spawn starts with the animator driving
            // the body and full health.
            RefillHealth();
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Only colliders tagged "Weapon" start or stop their NPCChainSaw effect.
            if (!collision.collider.CompareTag("Weapon")) return;

            var chainSaw = collision.collider.GetComponent<NPCChainSaw>();
            chainSaw.StartEffect();
        }

        private void OnCollisionExit(Collision collision)
        {
            if (!collision.collider.CompareTag("Weapon")) return;

            var chainSaw = collision.collider.GetComponent<NPCChainSaw>();
            chainSaw.StopEffect();
        }

        #region Private Methods

        protected override void OnKill(bool useRagdoll, bool removeBodyparts)
        {
            base.OnKill(useRagdoll, removeBodyparts);

            // Zero health makes IsAlive false, so later Kill calls return early.
            m_Health = 0;

            // Without a ragdoll the animator's "Dead" bool plays the death. With a ragdoll,
            // EnableRagdoll also disables the animator, and separable parts can then detach.
            if (!useRagdoll)
            {
                Animator.SetBool("Dead", true);
            }
            else
            {
                EnableRagdoll();

                if (removeBodyparts)
                {
                    SeparateBodyParts();
                }
            }
        }

        private void OnAnimatorIK(int layerIndex)
        {
            if (Animator == null) return;

            // Full weight hands the hand positions entirely to the IK targets below on every IK
            // pass.
            Animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1f);
            Animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1f);

            // Both hands aim at one point half a unit ahead along the character's facing and half
            // a unit up.
            var handPosition = Position + transform.forward * 0.5f + Vector3.up * 0.5f;
            // For example, with Position at the origin and the NPC facing +Z, both hands aim at
            // (0, 0.5, 0.5).
            Animator.SetIKPosition(AvatarIKGoal.LeftHand, handPosition);
            Animator.SetIKPosition(AvatarIKGoal.RightHand, handPosition);
        }

        private void RefillHealth()
        {
            m_Health = m_MaxHealth;
        }

        private void TeleportTo(Vector3 position)
        {
            // Unlike Enemy's version, this neither clears targets nor cancels a pending link; it
            // only snaps to NavMesh within 1.5 units or returns.
            if (!UnityEngine.AI.NavMesh.SamplePosition(position, out UnityEngine.AI.NavMeshHit navMeshHit, 1.5f, NavMeshAgent.areaMask))
            {
                return;
            }

            NavMeshAgent.Warp(navMeshHit.position);

            transform.position = navMeshHit.position;

            //in case of the center of the agent is not on the NavMesh
            //pathStatus always shows PathPartial so set update enabled -> false -> true
            NavMeshAgent.enabled = false;
            NavMeshAgent.enabled = true;
        }

        private System.Collections.IEnumerator TraverseOffMeshLink_Coroutine()
        {
            var offMeshLinkData = NavMeshAgent.currentOffMeshLinkData;
            var openable = offMeshLinkData.offMeshLink.GetComponentInChildren<OpenableInteractiveObject>();

            // A door the AI can't use is crossed only once it is open; the field is cleared a
            // frame later, so OnUpdate retries.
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
                    // When Interact succeeds, the NPC crosses right away; a failed Interact waits
                    // a frame, then clears the field so OnUpdate retries.
                    if (openable.Interact(this))                    
                    {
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
            yield return AI.AIUtils.TraverseOffMeshLink(this, data);
            // Clears the field once traversal completes so the next link can start a new
            // coroutine.
            m_OffMeshLinkCoroutine = null;
        }

        /// <summary>
        /// Initialize all installed body parts
        /// </summary>
        private void InitializeBodyParts()
        {
            // Walks from the last index down to zero and skips null entries.
            var length = m_BodyParts.SafeLength();
            while(length-- > 0)
            {
                var bodyPart = m_BodyParts[length];
                if (bodyPart == null) continue;

                bodyPart.Initialize(this);
            }
        }

        private void SeparateBodyParts()
        {
            var length = m_BodyParts.SafeLength();
            while (length-- > 0)
            {
                // Only SeparableBodypart entries detach; the cast skips every other part.
                var bodyPart = m_BodyParts[length] as SeparableBodypart;
                if (bodyPart == null) continue;

                bodyPart.Separate();
            }
        }

        private void ResetBodyparts()
        {
            foreach (var bodypart in m_BodyParts)
            {
                // Every cached part goes back to its default state on respawn and despawn.
                bodypart.ResetToDefault();
            }
        }

        private void StartLoopSound()
        {
            if (Audio == null) return;
            if (m_LoopSound == null) return;
            // Plays only when both an AudioSource and a loop clip exist.
            Audio.PlayClip(m_LoopSound, true);
        }

        private void StopLoopSound()
        {
            if (Audio == null) return;
            // Turning looping off and clearing the clip before Stop leaves the source empty until
            // the next StartLoopSound.
            Audio.loop = false;
            Audio.clip = null;
            Audio.Stop();
        }
        #endregion
    }
}

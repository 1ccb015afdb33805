/*
 * Runs the animations of the hanging bodies below this object while the player stands inside its
 * box trigger. The director's Initialize call gathers every HangingBody in the children once.
 * Player entry calls Idle on each body and player exit calls Stop. Colliders without the "Player"
 * tag are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Gameplay
{
    [RequireComponent(typeof(BoxCollider))]
    public class DungeonAnimatedZone : BaseBehaviour, IGameplayObject
    {
        private GameplayDirector m_Director;
        private bool m_IsInitialized;
        /// <summary>
        /// Empty until Initialize runs, so a trigger that fires before initialization animates
        /// nothing.
        /// </summary>
        private List<HangingBody> m_Bodies = new List<HangingBody>(4);

        bool IGameplayObject.IsInitialized => m_IsInitialized;
        GameplayDirector IGameplayObject.GameplayDirector => m_Director;

        void IGameplayObject.Initialize(GameplayDirector director)
        {
            m_Director = director;
            
            // Each call appends, so a second Initialize adds the same children again.
            m_Bodies.AddRange(GetComponentsInChildren<HangingBody>());
            
            m_IsInitialized = true;
        }

        void IGameplayObject.Deinitialize()
        {
        }

        void IGameplayObject.Reset()
        {
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!IsPlayer(other)) return;
            
            StartAnimations();
        }

        private void OnTriggerExit(Collider other)
        {
            if (!IsPlayer(other)) return;
            
            StopAnimations();
        }

        private bool IsPlayer(Collider collider)
        {
            return collider.CompareTag("Player");
        }

        private void StartAnimations()
        {
            foreach (var body in m_Bodies) body.Idle();
        }

        private void StopAnimations()
        {
            foreach (var body in m_Bodies) body.Stop();
        }

        private void OnDrawGizmos()
        {
            var box = GetComponent<BoxCollider>();
            Gizmos.color = new Color(255f, 255f, 0f, 0.25f);
            // The cube is drawn in the object's local space, so it follows the box's rotation and
            // scale.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            Gizmos.DrawCube(box.center, box.size);
        }
    }
}

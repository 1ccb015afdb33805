/*
 * Finds the interactive object the player's camera is aimed at and keeps it as the active
 * interaction. Enter and Leave messages go out whenever it changes. Work runs on a timer rather
 * than every frame: each tick either scans for a new target or rechecks the current one. In
 * tutorial mode, each tick also tracks whether a nearby collectable is in front of the camera and
 * sends pickup-zone enter and leave messages on each change. Distances come from the game settings
 * when the player spawns.
 */
using Game.Settings;
using UnityEngine;

namespace Game.Gameplay
{
    public class InteractiveObjectSensor : AgentComponent
    {
        [SerializeField] private float m_SphereCastRadius = 0.1f;
        
        private const float DEFAULT_SCAN_INTERVAL = 0.15f;

        private Player m_Player;
        private float m_InteractiveDistance;
        private float m_ScanDistance;
        /// <summary>
        /// Squared, so that range checks compare against sqrMagnitude without taking a square root.
        /// </summary>
        private float m_ScanDistanceSqr;
        private float m_PickupZoneDistance;
        private float m_RaycastMaxDistance;
        private float m_ScanInterval = DEFAULT_SCAN_INTERVAL;
        private float m_NextScanTime;
        /// <summary>
        /// Counted down each frame in OnUpdate and not read anywhere else here.
        /// </summary>
        private float m_NextCollectableReport;
        private bool m_IsInPickupZone;

        private CollectableInteractiveObject m_LastCollectable;
        private InteractiveObject m_ActiveInteraction;
        /// <summary>
        /// SphereCastNonAlloc fills at most these 20 slots; any further hits are dropped.
        /// </summary>
        private RaycastHit[] m_Hits = new RaycastHit[20];
        System.Collections.Generic.List<InteractiveObject> m_ObjectsToCheck = new System.Collections.Generic.List<InteractiveObject>(8);

        /// <summary>
        /// A single bit is set, so every cast here sees colliders on one physics layer only.
        /// </summary>
        private readonly int InteractiveLayerMask = 0b1_0000_0000;

        protected override void OnSpawn(Agent agent)
        {
            base.OnSpawn(agent);

            // Expects the spawning agent to be a Player, because the settings are read through it
            // on the next lines.
            m_Player = agent as Player;

            var settings = m_Player.GameplayDirector.GameSettings.InteractiveObjects;

            m_InteractiveDistance = settings.InteractiveDistance;
            // Casts reach half again as far as the interactive distance; for example, a distance
            // of 2 gives casts 3 units long.
            m_RaycastMaxDistance = m_InteractiveDistance * 1.5f;
            m_ScanDistance = settings.ScanDistance;
            m_ScanDistanceSqr = m_ScanDistance * m_ScanDistance;
            m_PickupZoneDistance = settings.PickupZoneDistance;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            
            m_NextCollectableReport -= Time.deltaTime;
            
            // With an interval of 0.15 s at 60 frames per second, about nine frames count down
            // before the next scan runs.
            if (m_NextScanTime > 0f)
            {
                m_NextScanTime -= Time.deltaTime;
                return;
            }

            m_NextScanTime = m_ScanInterval;

            if (m_Player == null) return;
            if (m_Player.GameplayDirector == null) return;

            if (m_ActiveInteraction == null)
                ScanForInteraction();
            else
                UpdateActiveInteractionState();

            CheckPickupZone();
        }

        private void ScanForInteraction()
        {
            // Each listed object that is shown, not held, within scan range and in front of the
            // camera triggers a sphere cast along the camera's forward axis. The cast does not
            // depend on which object triggered it; that object only decides whether the cast
            // happens.
            var interactiveObjects = m_Player.GameplayDirector.InteractiveObjects;
            var camera = m_Player.Camera;
            var cameraPosition = camera.transform.position;
            var cameraDirection = camera.transform.forward;

            for (var i = 0; i < interactiveObjects.SafeCount(); i++)
            {
                var interactiveObject = interactiveObjects[i];

				if (!interactiveObject.ShowInteraction) continue;
				if (IsPlayerHoldingItem(interactiveObject)) continue;

                var toObject = interactiveObject.Position - cameraPosition;
                if (toObject.sqrMagnitude > m_ScanDistanceSqr) continue;

                var isBehindCamera = Vector3.Dot(cameraDirection, toObject) < 0f;
                if (isBehindCamera) continue;
                
                m_ObjectsToCheck.Clear();

                var count = Physics.SphereCastNonAlloc(cameraPosition, m_SphereCastRadius, cameraDirection, m_Hits, m_RaycastMaxDistance, InteractiveLayerMask);
                if (count == 0) continue;
                
                CollectSphereCastObjects(count);

                var targetObject = GetTargetLookingAt();
                var targetCollectable = targetObject as CollectableInteractiveObject;

                // Priority order: first a collectable hit by the centre ray, then the first
                // collectable caught by the sphere cast if a direct line reaches it, then any
                // object hit by the centre ray. Only the first two end the loop. The third sets
                // the active interaction and lets later objects still replace it with a
                // collectable.
                var pickupable = GetCollectableItem(m_ObjectsToCheck);
                if (targetCollectable != null)
                {
                    SetActiveInteraction(targetCollectable);
                    break;
                }
                else if (pickupable != null && pickupable != m_ActiveInteraction && CheckIsVisible(pickupable))
                {
                    SetActiveInteraction(pickupable);
                    break;
                }
                else if (targetObject != null)
                {
                    SetActiveInteraction(targetObject);
                }
            }
        }

        private void UpdateActiveInteractionState()
        {
            var camera = m_Player.Camera;
            var cameraPosition = camera.transform.position;
            var cameraDirection = camera.transform.forward;

            var toObject = m_ActiveInteraction.Position - cameraPosition;
            
			// Each of the checks that follow drops the current target with a Leave message. A
			// replacement is only picked on a later tick, by ScanForInteraction, so a switch
			// between targets takes at least one extra scan interval.
			if (IsPlayerHoldingItem(m_ActiveInteraction))
			{
			    CleanActiveInteraction();
				return;
            }

			if (toObject.sqrMagnitude > m_ScanDistanceSqr)
			{
				CleanActiveInteraction();
				return;
			}

            var isBehindCamera = Vector3.Dot(cameraDirection, toObject) < 0f;
            if (isBehindCamera)
            {
                CleanActiveInteraction();
                return;
            }
            
            var count = Physics.SphereCastNonAlloc(cameraPosition, m_SphereCastRadius, cameraDirection, m_Hits, m_RaycastMaxDistance, InteractiveLayerMask);

            if (count == 0)
            {
                CleanActiveInteraction();
                return;
            }

            CollectSphereCastObjects(count);

            var targetObject = GetTargetLookingAt();
            var targetCollectable = targetObject as CollectableInteractiveObject;
            
            var pickupable = GetCollectableItem(m_ObjectsToCheck);
            // Priority order when re-checking: keep the target while the centre ray hits it as a
            // collectable, or while it is the first collectable caught by the sphere cast. Drop it
            // when a different visible collectable is caught, when the centre ray hits nothing
            // interactive, or when the centre ray hits a different object.
            if (targetCollectable != null)
            {
                if (targetCollectable != m_ActiveInteraction)
                    CleanActiveInteraction();

                return;
            }
            else if (pickupable == m_ActiveInteraction)
            {
                return;
            }
            else if (pickupable != null && pickupable != m_ActiveInteraction && CheckIsVisible(pickupable))
            {
                CleanActiveInteraction();
                return;
            }
            else if (targetObject == null)
            {
                CleanActiveInteraction();
            }

            // After the drop at 450, both sides here are null, so no second Leave message is sent.
            if (targetObject != m_ActiveInteraction) 
                CleanActiveInteraction();
		}

        private void CollectSphereCastObjects(int count)
        {
            m_ObjectsToCheck.Clear();
            
            for (var i = 0; i < count; i++)
            {
                var hit = m_Hits[i];
                var colliderObject = hit.collider.gameObject;
                var interactiveObject = colliderObject.GetComponent<InteractiveObject>();
                // Looks for the component on the collider's own object and then on its direct
                // parent only; colliders nested deeper resolve to nothing.
                if (interactiveObject == null && colliderObject.transform.parent != null) interactiveObject = colliderObject.transform.parent.GetComponent<InteractiveObject>();
                if (interactiveObject == null) continue;
                // The item the player is holding is left out, so it never becomes a target.
                if (IsPlayerHoldingItem(interactiveObject)) continue;
                m_ObjectsToCheck.Add(interactiveObject);
            }
        }

        private static CollectableInteractiveObject GetCollectableItem(System.Collections.Generic.List<InteractiveObject> items)
        {
            for (var i = 0 ; i < items.Count; i++)
            {
                // Returns the first collectable in the order the hits were stored, or null if
                // there is none.
                var collectable = items[i] as CollectableInteractiveObject;
                if (collectable != null)
                    return collectable;
            }

            return null;
        }

        private InteractiveObject GetTargetLookingAt()
        {
            var camera = m_Player.Camera;
            var cameraPosition = camera.transform.position;
            var cameraDirection = camera.transform.forward;

            // A thin ray along the camera's forward axis, as opposed to the sphere cast, so it
            // reports only what the screen centre points at.
            if (!Physics.Raycast(cameraPosition, cameraDirection, out var hit, m_RaycastMaxDistance, InteractiveLayerMask)) return null;

            var colliderObject = hit.collider.gameObject;
            var interactiveObject = colliderObject.GetComponent<InteractiveObject>();
            if (interactiveObject == null && colliderObject.transform.parent != null) interactiveObject = colliderObject.transform.parent.GetComponent<InteractiveObject>();

            return interactiveObject;
        }

        private bool IsPlayerHoldingItem(InteractiveObject obj)
        {
            var item = obj as IPlayerItem;
            if (item == null) return false;

            // Only objects that implement IPlayerItem can be held, and they are compared by
            // reference.
            return m_Player.HoldingItem == item;
        }

        private bool CheckIsVisible(InteractiveObject obj)
        {
            var cameraPosition = m_Player.Camera.transform.position;
            var toObject = obj.Position - cameraPosition;

            // The ray stops at the object's position. The object counts as visible only if the
            // first hit on the interactive layer resolves to that same object; colliders on other
            // layers never block the line.
            if (!Physics.Raycast(cameraPosition, toObject, out var hit, toObject.magnitude, InteractiveLayerMask)) return false;

            var colliderObject = hit.collider.gameObject;
            var interactiveObject = colliderObject.GetComponent<InteractiveObject>();
            if (interactiveObject == null && colliderObject.transform.parent != null) interactiveObject = colliderObject.transform.parent.GetComponent<InteractiveObject>();

            return interactiveObject == obj;
        }

        private void SetActiveInteraction(InteractiveObject interactiveObject)
        {
            if (m_ActiveInteraction == interactiveObject) return;
            // Hidden objects are refused, so an object whose ShowInteraction is off is never
            // announced.
            if (!interactiveObject.ShowInteraction) return;
            
            m_ActiveInteraction = interactiveObject;

            // Enter carries the player as data; Leave carries nothing.
            Messages.Send(MessageID.InteractiveObject.Enter, m_ActiveInteraction, m_Player);
        }

        private void CleanActiveInteraction()
        {
            Messages.Send(MessageID.InteractiveObject.Leave, m_ActiveInteraction, null);
            m_ActiveInteraction = null;
        }

        private void CheckPickupZone()
        {
            // Pickup-zone tracking runs only in tutorial mode.
            if (!m_Player.GameplayDirector.IsTutorial) return;

            var interactiveObjects = m_Player.GameplayDirector.InteractiveObjects;
            var camera = m_Player.Camera;
            var cameraPosition = camera.transform.position;
            var cameraDirection = camera.transform.forward;
            var isNearCollectable = false;

            for (var i = 0; i < interactiveObjects.SafeCount(); i++)
            {
                var interactiveObject = interactiveObjects[i] as CollectableInteractiveObject;

                if (interactiveObject == null) continue;
                if (!interactiveObject.ShowInteraction) continue;
                // Collectables that use the spawn system are skipped and never count toward the
                // zone.
                if (interactiveObject.UseSpawnSystem) continue;

                var toObject = interactiveObject.Position - cameraPosition;

                // Uses the true distance here, not the squared value used by the scan.
                if (toObject.magnitude > m_PickupZoneDistance) continue;

                var isBehindCamera = Vector3.Dot(cameraDirection, toObject) < 0f;
                if (isBehindCamera) continue;

                isNearCollectable = true;
                m_LastCollectable = interactiveObject;

                break;
            }

            // Messages are sent only on a change of state. Moving from one nearby collectable to
            // another while staying in the zone sends nothing new, and the Leave message carries
            // the last collectable found.
            if (isNearCollectable && !m_IsInPickupZone)
            {
                Messages.Send(MessageID.InteractiveObject.PickupZoneEnter, this, m_LastCollectable);
            }
            else if (!isNearCollectable && m_IsInPickupZone)
            {
                Messages.Send(MessageID.InteractiveObject.PickupZoneLeave, this, m_LastCollectable);
                m_LastCollectable = null;
            }

            m_IsInPickupZone = isNearCollectable;
        }
    }   
}

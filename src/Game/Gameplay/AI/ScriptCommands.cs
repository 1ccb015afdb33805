/*
 * Two concrete script commands, each doing all its work in OnActivate. One enables a scene object
 * and triggers its GameplayEffect if it has one. The other kills the owner and pushes its ragdoll
 * toward a destination.
 */
using UnityEngine;

namespace Game.Gameplay.AI
{
    public class AIScriptCommandActivateObject : AIScriptCommand
    {
        public override ECommandType Type { get { return ECommandType.ActivateObject; } }

        protected override void OnActivate()
        {
            base.OnActivate();

            GameObject go = Data.GameObject;

            if (go == null)
                return;

            go.SetActive(true);

            GameplayEffect effect = go.GetComponent<GameplayEffect>();

            if (effect == null)
                return;

            effect.Activate();
        }
    }

    public class AIScriptCommandAddForce : AIScriptCommand
    {
        public override ECommandType Type { get { return ECommandType.AddForce; } }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Kill runs before any check, so the owner dies even when no force can be applied.
            Owner.Kill(true, false, false);

            if (Owner.Ragdoll == null)
                return;

            Transform destination = Data.Destination;

            if (destination == null)
                return;

            // The impulse has magnitude Data.Speed and points toward the destination: with Speed 5
            // and a target straight ahead, the result is a 5-unit forward impulse.
            Vector3 force = (destination.position - Owner.Position).normalized * Data.Speed;

            {
                DragPoint[] dragPoints = (Owner as NPC).DragPoints;

                // Only the first drag point matching Data.DragPoint is pushed; when none matches,
                // every ragdoll rigidbody gets the same impulse.
                for(int i = 0; i < dragPoints.SafeLength(); i++)
                {
                    DragPoint dragPoint = dragPoints[i];

                    if(dragPoint.Type == Data.DragPoint)
                    {
                        dragPoint.RigidBody.AddForce(force, ForceMode.Impulse);
                        return;
                    }
                }

                var ragdollRigidbodies = Owner.Ragdoll.Rigidbodies;

                foreach (var rigidbody in ragdollRigidbodies)
                {
                    rigidbody.AddForce(force, ForceMode.Impulse);
                }
            }
        }
    }
}

/*
 * Marks a patrol point in the scene view as a semi-transparent yellow sphere of radius 0.2, drawn
 * larger and opaque when selected; AIWaypointNetwork collects these.
 */
using UnityEngine;

namespace Game.Gameplay.AI
{
    public class AIPatrolWaypoint : BaseBehaviour
    {
        private const float RADIUS = 0.2f;

        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(1f, 1f, 0f, 0.7f);
            Gizmos.DrawSphere(transform.position, RADIUS);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(1f, 1f, 0f, 1f);
            Gizmos.DrawSphere(transform.position, RADIUS + 0.1f);
        }
    }
}

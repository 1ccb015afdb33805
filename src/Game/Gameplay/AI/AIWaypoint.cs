/*
 * Marks a generic AI waypoint in the scene view with a radius 0.2 sphere whose colour comes from
 * ColorUtils.GetColor, drawn 0.1 larger and with full alpha when selected.
 */
using UnityEngine;

namespace Game.Gameplay.AI
{
    public class AIWaypoint : BaseBehaviour
    {
        private const float RADIUS = 0.2f;

        private void OnDrawGizmos()
        {
            Gizmos.color = ColorUtils.GetColor(0f, 255f, 0f, 0.7f);
            Gizmos.DrawSphere(transform.position, RADIUS);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = ColorUtils.GetColor(0f, 255f, 0f, 1f);
            Gizmos.DrawSphere(transform.position, RADIUS + 0.1f);
        }
    }
}

/*
 * Fills the inherited Waypoints list in Start with the transforms of active AIPatrolWaypoint
 * children, appending to whatever the list already holds.
 */
using UnityEngine;

namespace Game.Gameplay.AI
{
    public class AIWaypointNetwork : HDK_AIWaypointNetwork
    {
        private void Start()
        {
            CollectWaypoints();
        }

        private void CollectWaypoints()
        {
            AIPatrolWaypoint[] waypoints = GetComponentsInChildren<AIPatrolWaypoint>(false);

            for (int i = 0; i < waypoints.Length; i++)
                Waypoints.Add(waypoints[i].transform);
        }
    }
}

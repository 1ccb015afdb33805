using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The waypoints an AI patrols, in order.
/// </summary>
public class HDK_AIWaypointNetwork : MonoBehaviour
{
	public List<Transform> Waypoints = new List<Transform>();
}

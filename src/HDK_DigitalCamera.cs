using UnityEngine;

/// <summary>
/// Marks the player's digital camera; the player only looks it up.
/// </summary>
public class HDK_DigitalCamera : MonoBehaviour
{
}

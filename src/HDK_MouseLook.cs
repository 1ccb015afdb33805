using UnityEngine;

/// <summary>
/// Marks the player's mouse look; the player only looks it up.
/// </summary>
public class HDK_MouseLook : MonoBehaviour
{
}

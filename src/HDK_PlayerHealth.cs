using UnityEngine;

/// <summary>
/// The player's health, from 100 down; Revive fills it again.
/// </summary>
public class HDK_PlayerHealth : MonoBehaviour
{
	private const float MAX_HEALTH = 100f;

	private float _health = MAX_HEALTH;

	public float Health { get { return _health; } }

	public void TakeDamage(float damage)
	{
		_health -= damage;
	}

	public void Revive()
	{
		_health = MAX_HEALTH;
	}
}

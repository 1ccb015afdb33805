using Game.Gameplay;
using UnityEngine;

/// <summary>
/// A gun that fires single shots along the player's view and damages the zombie it hits.
/// </summary>
public class HDK_FireWeapon : MonoBehaviour
{
	/// <summary>
	/// The layers a shot can hit; trigger volumes are ignored.
	/// </summary>
	[SerializeField]
	private LayerMask _hitLayers = ~0;

	[SerializeField]
	private int _damage = 25;

	[SerializeField]
	private float _force = 10f;

	[SerializeField]
	private float _range = 100f;

	public void FireSemi()
	{
		Transform view = GetComponentInParent<Player>().Camera.transform;
		Vector3 direction = view.forward;

		RaycastHit hit;

		if (Physics.Raycast(view.position, direction, out hit, _range, _hitLayers, QueryTriggerInteraction.Ignore) == false)
		{
			return;
		}

		HDK_AIZombieStateMachine zombie = hit.collider.GetComponentInParent<HDK_AIZombieStateMachine>();

		if (zombie == null)
		{
			return;
		}

		zombie.TakeDamage(hit.point, direction * _force, _damage, hit.rigidbody);
	}
}

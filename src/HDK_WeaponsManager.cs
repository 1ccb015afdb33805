using System.Collections;
using UnityEngine;

/// <summary>
/// Holds the player's current gun and puts it away.
/// </summary>
public class HDK_WeaponsManager : MonoBehaviour
{
	/// <summary>
	/// The gun in the player's hands; null when none.
	/// </summary>
	public GameObject currentGun;

	[SerializeField]
	private AudioClip _putdownSound;

	/// <summary>
	/// Seconds the gun stays in view while it is lowered, unless put away at once.
	/// </summary>
	[SerializeField]
	private float _putdownTime = 0.5f;

	public HDK_FireWeapon CurrentFireWeapon
	{
		get
		{
			if (currentGun == null)
			{
				return null;
			}

			return currentGun.GetComponent<HDK_FireWeapon>();
		}
	}

	/// <summary>
	/// The gun stops being current at once; it is hidden now or after the put-down time.
	/// </summary>
	public void gun_Putdown(bool playSound, bool immediately)
	{
		GameObject gun = currentGun;
		currentGun = null;

		if (playSound)
		{
			GetComponent<AudioSource>().PlayOneShot(_putdownSound);
		}

		if (immediately)
		{
			gun.SetActive(false);
			return;
		}

		StartCoroutine(Hide_Coroutine(gun));
	}

	private IEnumerator Hide_Coroutine(GameObject gun)
	{
		yield return new WaitForSeconds(_putdownTime);

		gun.SetActive(false);
	}
}

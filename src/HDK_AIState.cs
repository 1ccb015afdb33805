using UnityEngine;

/// <summary>
/// One state of an HDK_AIStateMachine on the same object. The plain state keeps its machine in it;
/// derived states return another type from OnUpdate to switch.
/// </summary>
public class HDK_AIState : MonoBehaviour
{
	[SerializeField]
	protected AIStateType _stateType;

	public AIStateType stateType { get { return _stateType; } }

	public virtual void OnEnterState() { }

	public virtual void OnExitState() { }

	/// <summary>
	/// Returns the type of the state to run next.
	/// </summary>
	public virtual AIStateType OnUpdate()
	{
		return _stateType;
	}

	/// <summary>
	/// Degrees from one vector to the other around the up axis, negative when turning left.
	/// </summary>
	public static float FindSignedAngle(Vector3 fromVector, Vector3 toVector)
	{
		fromVector.y = 0f;
		toVector.y = 0f;

		float angle = Vector3.Angle(fromVector, toVector);

		return angle * Mathf.Sign(Vector3.Cross(fromVector, toVector).y);
	}
}

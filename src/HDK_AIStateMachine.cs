using System.Collections.Generic;
using Game.Gameplay;
using UnityEngine;
using UnityEngine.AI;

public enum AIStateType
{
	None,
	Idle,
	Alerted,
	Dead,
}

public enum AITargetType
{
	None,
	Audio,
	Visual_Player,
}

public enum AIBoneControlType
{
	Animated,
	Ragdoll,
	RagdollToAnim,
}

/// <summary>
/// Which axis of the root bone points up from the back when the ragdoll lies on its back.
/// </summary>
public enum AIBoneAlignmentType
{
	XAxis,
	YAxis,
	ZAxis,
	XAxisInverted,
	YAxisInverted,
	ZAxisInverted,
}

/// <summary>
/// A bone's pose captured from the ragdoll, to blend from when the animator takes over again.
/// </summary>
public class BodyPartSnapshot
{
	public Transform transform;
	public Vector3 position;
	public Quaternion rotation;
}

/// <summary>
/// Something the AI noticed: what kind it is, where, and how far away.
/// </summary>
public class AITarget
{
	private AITargetType _type = AITargetType.None;
	private Collider _collider;
	private Vector3 _position;
	private float _distance = float.MaxValue;

	public AITargetType type { get { return _type; } }
	public Collider collider { get { return _collider; } }
	public Vector3 position { get { return _position; } }
	public float distance { get { return _distance; } }

	public void Set(AITargetType type, Collider collider, Vector3 position, float distance)
	{
		_type = type;
		_collider = collider;
		_position = position;
		_distance = distance;
	}

	public void Clear()
	{
		_type = AITargetType.None;
		_collider = null;
		_position = Vector3.zero;
		_distance = float.MaxValue;
	}
}

/// <summary>
/// Base of the AI: it keeps the threats, runs the current HDK_AIState of the object and switches to
/// the state type that state returns.
/// </summary>
public abstract class HDK_AIStateMachine : MonoBehaviour
{
	public AITarget VisualThreat = new AITarget();
	public AITarget AudioThreat = new AITarget();

	/// <summary>
	/// Set by animator states (HDK_CinematicEnabler); while true, hits always ragdoll.
	/// </summary>
	public bool cinematicEnabled;

	[SerializeField]
	protected Transform _rootBone;

	[SerializeField]
	protected AIBoneAlignmentType _rootBoneAlignment = AIBoneAlignmentType.ZAxis;

	[SerializeField]
	protected Transform _eyes;

	[SerializeField]
	protected float _autoDetectRange = 5f;

	[SerializeField]
	protected float _meleeRange = 1.5f;

	// Filled at declaration so targets and states can be cleared before Start has run.
	protected Dictionary<AIStateType, HDK_AIState> _states = new Dictionary<AIStateType, HDK_AIState>();
	protected List<Rigidbody> _bodyParts = new List<Rigidbody>();

	protected HDK_AIState _currentState;
	protected AIStateType _currentStateType = AIStateType.None;

	protected Animator _animator;
	protected NavMeshAgent _navAgent;
	protected Collider _collider;

	public Enemy Owner { get; private set; }

	public Transform eyes { get { return _eyes; } }
	public Animator animator { get { return _animator; } }
	public NavMeshAgent navAgent { get { return _navAgent; } }
	public bool inMeleeRange { get; private set; }

	/// <summary>
	/// Clears the threat being followed: the player in sight before any sound.
	/// </summary>
	public void ClearTarget()
	{
		if (VisualThreat.type != AITargetType.None)
		{
			VisualThreat.Clear();
			return;
		}

		AudioThreat.Clear();
	}

	public void ClearAllTargets()
	{
		VisualThreat.Clear();
		AudioThreat.Clear();
	}

	public abstract void TakeDamage(Vector3 position, Vector3 force, int damage, Rigidbody bodyPart, int hitDirection = 0);

	protected virtual void Start()
	{
		Owner = GetComponent<Enemy>();
		_animator = GetComponent<Animator>();
		_navAgent = GetComponent<NavMeshAgent>();
		_collider = GetComponent<Collider>();

		if (_rootBone != null)
		{
			_bodyParts.AddRange(_rootBone.GetComponentsInChildren<Rigidbody>());
		}

		foreach (HDK_AIState state in GetComponents<HDK_AIState>())
		{
			_states[state.stateType] = state;
		}

		if (_states.TryGetValue(AIStateType.Idle, out _currentState))
		{
			_currentStateType = AIStateType.Idle;
			_currentState.OnEnterState();
		}

		foreach (HDK_AIStateMachineLink link in _animator.GetBehaviours<HDK_AIStateMachineLink>())
		{
			link.stateMachine = this;
		}
	}

	protected virtual void Update()
	{
		if (_currentState == null)
		{
			return;
		}

		AIStateType nextStateType = _currentState.OnUpdate();

		if (nextStateType == _currentStateType)
		{
			return;
		}

		HDK_AIState nextState;

		if (_states.TryGetValue(nextStateType, out nextState) == false)
		{
			return;
		}

		_currentState.OnExitState();
		nextState.OnEnterState();

		_currentState = nextState;
		_currentStateType = nextStateType;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.GetComponent<HDK_MeleeZoneTrigger>() == null)
		{
			return;
		}

		inMeleeRange = true;
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.GetComponent<HDK_MeleeZoneTrigger>() == null)
		{
			return;
		}

		inMeleeRange = false;
	}
}

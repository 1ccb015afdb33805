/*
 * Animator state behaviour base that holds an assignable HDK_AIStateMachine reference for
 * subclasses.
 */
using UnityEngine;

public class HDK_AIStateMachineLink : StateMachineBehaviour
{
	protected HDK_AIStateMachine _stateMachine = null;

	public HDK_AIStateMachine stateMachine
	{
		set
		{
			_stateMachine = value;
		}
	}
}

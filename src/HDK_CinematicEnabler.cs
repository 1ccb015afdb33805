/*
 * Animator state behaviour that sets the linked state machine's cinematicEnabled flag to OnEnter
 * when its animator state starts and to OnExit when it ends. Without a linked machine it does
 * nothing, and in the zombie a true flag makes any hit ragdoll.
 */
using UnityEngine;

public class HDK_CinematicEnabler : HDK_AIStateMachineLink
{
    public bool OnEnter;

    public bool OnExit;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animStateInfo, int layerIndex)
    {
        if (_stateMachine)
        {
            _stateMachine.cinematicEnabled = this.OnEnter;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo animStateInfo, int layerIndex)
    {
        if (_stateMachine)
        {
            _stateMachine.cinematicEnabled = this.OnExit;
        }
    }
}

/*
 * Passes each state enter and exit on the animator to the assigned listener as the state's short
 * name hash, so the listener must be set before any state change.
 */
using UnityEngine;


public class AnimationEvents : StateMachineBehaviour
{

    public IAnimationListener listener;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        listener.OnAnimationStateEnter(stateInfo.shortNameHash);
    }
    
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        listener.OnAnimationStateExit(stateInfo.shortNameHash);
    }
}

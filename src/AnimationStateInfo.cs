using UnityEngine;

/// <summary>
/// Put on animator states to describe them: whether the state is the idle default, uses its own
/// face animation, may hurt an arm or a leg, and which yaw the model takes. Entering and leaving the
/// state reports it to the avatar that registered as handler (none for portrait copies).
/// </summary>
public class AnimationStateInfo : StateMachineBehaviour
{
    public AnimationStateInfoHandler animationStateInfoHandler;
    public bool defaultState;
    public bool customFace;
    public bool canBreakArm;
    public bool canBreakLeg;
    public float rotationOverride;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animationStateInfoHandler != null)
        {
            animationStateInfoHandler.SetAnimationStateInfo(this);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animationStateInfoHandler != null)
        {
            animationStateInfoHandler.ClearAnimationStateInfo(this);
        }
    }
}

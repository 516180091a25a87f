/*
 * Prepares the animated human body and relays animator callbacks: Start flags the body as
 * animated, hands this component to every AnimationStateInfo behaviour of the Animator and turns
 * on two-sided shadows, while state info passed in later sets the body's yaw.
 */
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Animator))]
public class HumanAvatar : MonoBehaviour, AnimationStateInfoHandler
{
    public System.Action<string> animationEventAction;
    public AnimationStateInfo animationStateInfo;

    private void Awake()
    {
        // Apparently the root avatar object is stuck at (0,90,0) rotation
        gameObject.transform.localRotation = Quaternion.identity;
    }

    void Start()
    {
        GetComponent<Animator>().SetBool("isBodyAnimated", true);

        foreach (AnimationStateInfo stateInfo in GetComponent<Animator>().GetBehaviours <AnimationStateInfo>())
        {
            stateInfo.animationStateInfoHandler = this;
        }

        // Only direct children are visited; skinned meshes nested deeper keep their shadow mode.
        foreach (Transform child in transform)
        {
            SkinnedMeshRenderer renderer = child.GetComponent<SkinnedMeshRenderer>();
            if (renderer != null)
            {
                renderer.shadowCastingMode = ShadowCastingMode.TwoSided;
            }
        }
    }

    public void AnimationEvent(string name)
    {
        animationEventAction(name);
    }

    public void SetAnimationStateInfo(AnimationStateInfo animationStateInfo)
    {
        this.animationStateInfo = animationStateInfo;
        if (this.animationStateInfo != null)
        {
            transform.localRotation = Quaternion.Euler(0f, this.animationStateInfo.rotationOverride, 0f);
        }
    }

    public void ClearAnimationStateInfo(AnimationStateInfo animationStateInfo)
    {
        // Clears only when the leaving state is still the stored one, so a late clear from an
        // older state leaves a newer state in place.
        if (this.animationStateInfo == animationStateInfo)
        {
            this.animationStateInfo = null;
        }
    }
}

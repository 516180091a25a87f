using UnityEngine;

/// <summary>
/// Receiver for the animation events of a character copy without a HumanAvatar (the portrait
/// model): the clips call AnimationEvent on every model they play on, and a copy that only poses
/// has nothing to do for them.
/// </summary>
public class DefaultAnimationEventReceiver : MonoBehaviour
{
    public void AnimationEvent(string name)
    {
    }
}

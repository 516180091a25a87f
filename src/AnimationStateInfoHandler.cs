/*
 * Contract for objects that receive and clear an AnimationStateInfo value.
 */
using UnityEngine;

public interface AnimationStateInfoHandler
{
	void SetAnimationStateInfo(AnimationStateInfo animationStateInfo);

	void ClearAnimationStateInfo(AnimationStateInfo animationStateInfo);
}

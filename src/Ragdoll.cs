/*
 * Abstract base for character ragdolls: subclasses build the physics bodies, switch between
 * ragdoll and normal state, expose body transforms and rigidbodies, and save state through a
 * Serializable subclass. The base keeps the enabled flag and offers a reset plus helpers for
 * configuring CharacterJoint limits and anchors.
 */
using UnityEngine;

public abstract class Ragdoll : MonoBehaviour
{
	protected Ragdoll()
	{
	}

	/// <summary>
	/// Subclasses must keep this in step inside SetRagdollEnabled, since IsRagdollEnabled and
	/// ResetRagdollIfEnabled read it.
	/// </summary>
	protected bool ragdollEnabled;

	protected bool ragdollSetUp;

	public abstract void SetupRagdoll(GameObject avatar, bool ragdollEnabled);

	public abstract void SetRagdollEnabled(bool enabled, bool carried = false, bool immediate = false);

	public abstract Vector3 GetUpperBodyPosition();

	public abstract Vector3 GetHeadPosition();

	public abstract Transform GetRightArmTransform();

	public abstract Transform GetRightItemTransform();

	public abstract Transform GetLeftItemTransform();

	public abstract Transform GetUpperBodyTransform();

	public abstract Transform GetMainRigidBodyTransform();

	public abstract void AddForceToUpperBody(Vector3 direction);

	public abstract Rigidbody GetMainRigidbody();

	public abstract Rigidbody GetHeadRigidbody();

	public abstract Ragdoll.Serializable GetSerializable();

	public abstract void InitFromSerializable(Ragdoll.Serializable serial);

	public void ResetRagdollIfEnabled(bool carried)
	{
		if (ragdollEnabled)
		{
			// Turns the ragdoll off immediately and back on non-immediately, restarting it; does
			// nothing while disabled.
			SetRagdollEnabled(false, carried, true);
			SetRagdollEnabled(true, carried, false);
		}
	}

	public bool IsRagdollEnabled()
	{
		return ragdollEnabled;
	}

	protected static void SetCharacterJointLimits(CharacterJoint joint, float lowTwist, float highTwist, float swing1, float swing2)
	{
		// Each limit is a struct, so a new one is built and assigned whole; its fields other than
		// limit stay at their defaults.
		SoftJointLimit lowTwistLimit = default(SoftJointLimit);
		lowTwistLimit.limit = lowTwist;
		joint.lowTwistLimit = lowTwistLimit;
		SoftJointLimit highTwistLimit = default(SoftJointLimit);
		highTwistLimit.limit = highTwist;
		joint.highTwistLimit = highTwistLimit;
		SoftJointLimit swing1Limit = default(SoftJointLimit);
		swing1Limit.limit = swing1;
		joint.swing1Limit = swing1Limit;
		SoftJointLimit swing2Limit = default(SoftJointLimit);
		swing2Limit.limit = swing2;
		joint.swing2Limit = swing2Limit;
	}

	protected static void SetCharacterJointAnchor(CharacterJoint joint, Vector3 anchor)
	{
		// Turning off automatic configuration keeps Unity from recomputing the connected anchor
		// over the given value.
		joint.autoConfigureConnectedAnchor = false;
		joint.connectedAnchor = anchor;
	}

	/// <summary>
	/// Empty base that subclasses extend with their own saved state.
	/// </summary>
	[System.Serializable]
	public class Serializable
	{
	}
}

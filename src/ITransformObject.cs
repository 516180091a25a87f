/*
 * Transform-like object exposing validity, a position and a rotation.
 */
using UnityEngine;

public interface ITransformObject
{
	bool IsValid();

	Vector3 GetPosition();

	Quaternion GetRotation();
}

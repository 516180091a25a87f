/*
 * Five body parts, numbered implicitly from zero in declaration order.
 */
using System;

[Serializable]
internal enum BodyPart
{
	Leg,
	LeftArm,
	RightArm,
	UpperBody,
	Head
}

/*
 * Two control modes: civilian and combat.
 */
using System;

[Serializable]
public enum ControlMode
{
	Civilian,
	Combat
}

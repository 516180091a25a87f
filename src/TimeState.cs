/*
 * Time speeds from paused up to hyperspeed.
 */
using System;

[Serializable]
public enum TimeState
{
	Paused,
	Normal,
	Fast,
	VeryFast,
	Hyperspeed
}

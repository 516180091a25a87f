/*
 * Six emotional state values, with Default first so it is zero.
 */
using System;

[Serializable]
internal enum EmontionalState
{
	Default,
	Happy,
	Sad,
	Angry,
	Unconscious,
	Asleep
}

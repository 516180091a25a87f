/*
 * Four serializable walk directions: from left, top, right or bottom.
 */
using System;

[Serializable]
internal enum AlgorithmWalkDirection
{
	FromLeft,
	FromTop,
	FromRight,
	FromBottom
}

/*
 * Per-foliage LOD record holding a position, a distance offset, and visibility and obstruction
 * flags.
 */
using System;
using UnityEngine;

[Serializable]
internal struct FoliageDataForLOD
{
	public Vector3 position;

	public float distanceOffset;

	public bool visible;

	public bool obstructed;
}

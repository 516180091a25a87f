/*
 * Top-level build modes, serializable: none, furniture or construction.
 */
using System;

[Serializable]
public enum BuildMode
{
	None,
	Furniture,
	Construction
}

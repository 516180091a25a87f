/*
 * Two floating text templates: static and ascending.
 */
using System;

[Serializable]
public enum FloatingTextTemplate
{
	Static,
	Ascending
}

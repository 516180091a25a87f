/*
 * Two build select panel modes: household and construction.
 */
using System;

[Serializable]
public enum BuildSelectPanelMode
{
	Household,
	Construction
}

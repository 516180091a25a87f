/*
 * Selectable languages, with Custom as the final entry.
 */
using System;

[Serializable]
public enum Language
{
	English,
	German,
	French,
	Spanish,
	Portuguese,
	Turkish,
	Russian,
	Ukrainian,
	Custom
}

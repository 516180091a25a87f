/*
 * Two gender values: male and female.
 */
using System;

[Serializable]
public enum Gender
{
	Male,
	Female
}

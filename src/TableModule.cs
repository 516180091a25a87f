/*
 * Declares a serializable module type without behaviour of its own.
 */
using System;

[Serializable]
public class TableModule : Module
{
}

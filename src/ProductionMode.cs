/*
 * Production modes: produce, produce infinite and keep in stock.
 */
using System;

[Serializable]
public enum ProductionMode
{
	Produce,
	ProduceInfinite,
	KeepInStock
}

/// <summary>
/// Single-method contract for switching a module active or inactive.
/// </summary>
internal interface EffectControlledModule
{
	void SetActive(bool active);
}

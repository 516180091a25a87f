using System;
using UnityEngine;

/// <summary>
/// Light of the furniture, switched by an EffectsModule: the model's child named objectName holds
/// the light and is shown or hidden. Without such a child there is nothing to switch.
/// </summary>
[Serializable]
public class LightModule : Module, EffectControlledModule
{
    public string objectName = "light";

    public void SetActive(bool active)
    {
        Transform lightTransform = parent.GetTransform().Find(objectName);
        if (lightTransform != null)
        {
            lightTransform.gameObject.SetActive(active);
        }
    }
}

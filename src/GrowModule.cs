using System;
using UnityEngine;

/// <summary>
/// Makes the furniture grow: its scale rises from startScale to full size over growDuration
/// seconds of updates (the furniture needs "needsUpdate"), then stays.
/// </summary>
[Serializable]
public class GrowModule : Module
{
    public float growDuration = 600f;
    public float startScale = 0.2f;

    /// <summary>
    /// From 0 (just placed) to 1 (fully grown).
    /// </summary>
    private float progress;

    public override void Start()
    {
        ApplyScale();
    }

    public override void Update(float updateDeltaTime)
    {
        if (progress >= 1f)
        {
            return;
        }
        progress = Mathf.Min(1f, progress + updateDeltaTime / growDuration);
        ApplyScale();
    }

    private void ApplyScale()
    {
        parent.SetLocalScale(Vector3.one * (startScale + (1f - startScale) * progress));
    }

    public override Module.Serializable GetModuleSerializable()
    {
        return new Serializable { name = name, progress = progress };
    }

    public override void InitWithModuleSerializable(Module.Serializable serial)
    {
        if (serial is Serializable)
        {
            progress = ((Serializable)serial).progress;
        }
    }

    [Serializable]
    public class Serializable : Module.Serializable
    {
        public float progress;
    }
}

using System;
using UnityEngine;

/// <summary>
/// Particle effect ("Resources/VFX/&lt;particlesName&gt;") placed at a local position of the
/// furniture. It runs from the start unless an EffectsModule switches it.
/// </summary>
[Serializable]
public class ParticleModule : Module, EffectControlledModule
{
    public string particlesName;
    public float[] position = new float[3];

    private GameObject particles;

    public override void Start()
    {
        Init();
    }

    /// <summary>
    /// Guarded so SetActive can run before Start without creating the effect twice.
    /// </summary>
    private void Init()
    {
        if (particles != null)
        {
            return;
        }
        GameObject prefab = Resources.Load<GameObject>("VFX/" + particlesName);
        if (prefab == null)
        {
            throw new Exception("ParticleModule: Couldn't load particles prefab 'Resources/VFX/" + particlesName + "'");
        }
        particles = UnityEngine.Object.Instantiate(prefab, parent.GetTransform());
        particles.transform.localPosition = new Vector3(position[0], position[1], position[2]);
    }

    public void SetActive(bool active)
    {
        Init();
        particles.SetActive(active);
        ParticleSystem particleSystem = particles.GetComponent<ParticleSystem>();
        if (active && particleSystem != null && !particleSystem.isPlaying)
        {
            particleSystem.Play();
        }
    }
}

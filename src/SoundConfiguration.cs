/*
 * Holds one pending sound (its audio source, name, volume and pitch) with a delay in seconds that
 * callers reduce each frame through Update, playing it once ShouldPlayNow sees the delay at zero
 * or below.
 */
using UnityEngine;

public class SoundConfiguration
{
    public SoundConfiguration(AudioSource source, string soundName, float volume=0.0f, float pitch=0f, float delay=0f)
    {
        this.source = source;
        this.soundName = soundName;
        this.volume = volume;
        this.pitch = pitch;
        this.delay = delay;
    }

    public AudioSource source { get; private set; }
    public string soundName { get; private set; }
    public float volume { get; private set; }
    public float pitch { get; private set; }
    public float delay { get; private set; }

    public void Update(float deltaTime)
    {
        delay -= deltaTime;
    }

    public bool ShouldPlayNow()
    {
        return delay <= 0.0f;
    }
}

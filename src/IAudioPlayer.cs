/*
 * Accepts a Unity AudioMixerGroup through a single setter.
 */
using UnityEngine.Audio;

public interface IAudioPlayer
{
	void SetAudioMixerGroup(AudioMixerGroup audioMixerGroup);
}

/*
 * Plays a named clip from a child AudioSource of the parent, once, looped, or repeated with a
 * randomized pause counted down in Update. Init builds and starts the source only once, whether it
 * is reached from Start or from SetActive, and registers the module with the world audio manager.
 * SetActive schedules the next repetition or resumes a one-shot sound, and stops playback on
 * deactivation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class SoundModule : Module, IAudioPlayer, EffectControlledModule
{
	public string soundName = "";
	public bool loop;
	/** `global`, not `local`, just like `AudioSource.spatialBlend`. */
	public bool global;
	public float maxDistance = 35;
	public float volume = 1;
	/** Make sound repeat. */
	public bool repeat;
	/** How much time from end of one repetition until the next. */
	public float timeBetweenRepetition = 2;
	/** Gets added/substracted from `timeBetweenRepetition` at every repetition. */
	public float randomTimeOffset;


	private bool isInitialized;

	/// <summary>
	/// Starts at 0, so with repeat set the first Update replays at once unless SetActive scheduled
	/// a later play.
	/// </summary>
	private float timeUntilNextPlay;

	private AudioSource audioSource;


	public override void Start()
	{
		Init();
	}

	private void Init()
	{
		if(isInitialized)
			return;
		isInitialized = true;

		GameObject go = new GameObject();
		go.transform.SetParent(parent.GetTransform());
		go.transform.localPosition = Vector3.zero;
		audioSource = go.AddComponent<AudioSource>();
		audioSource.clip = WorldAudioManager.GetClip(soundName);
		audioSource.loop = loop;
		audioSource.volume = volume;
		audioSource.maxDistance = maxDistance;
		audioSource.rolloffMode = AudioRolloffMode.Linear;
		// 0 is fully 2D and 1 fully 3D, so global sounds ignore distance.
		audioSource.spatialBlend = global ? 0 : 1;
		audioSource.dopplerLevel = 0;
		audioSource.Play();

		WorldAudioManager.RegisterAudioPlayer(this);
	}

	public override void Update(float updateDeltaTime)
	{
		if(repeat)
		{
			timeUntilNextPlay -= updateDeltaTime;
			if(timeUntilNextPlay <= 0)
			{
				audioSource.clip = WorldAudioManager.GetClip(soundName);
				audioSource.Play();
				// Example: 2 with an offset of 0.5 gives a pause from 1.5 to 2.5.
				timeUntilNextPlay = timeBetweenRepetition + UnityEngine.Random.Range(-randomTimeOffset, randomTimeOffset);
			}
		}
	}

	public void SetActive(bool active)
	{
		Init();
		if(active)
		{
			if(repeat)
			{
				// Activation waits half the usual pause; with the default of 2, that is 1 ± the
				// offset.
				timeUntilNextPlay = (timeBetweenRepetition / 2) + UnityEngine.Random.Range(-randomTimeOffset, randomTimeOffset);
			}
			else if(!repeat && !audioSource.isPlaying)
			{
				audioSource.Play();
			}
		}
		if(!active && audioSource.isPlaying)
		{
			audioSource.Stop();
		}
	}

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction>();
	}

	/// <summary>
	/// audioSource exists only after Init has run.
	/// </summary>
	public void SetAudioMixerGroup(AudioMixerGroup audioMixerGroup)
	{
		audioSource.outputAudioMixerGroup = audioMixerGroup;
	}
}

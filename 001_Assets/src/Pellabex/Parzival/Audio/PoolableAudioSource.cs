/*
 * Wraps one pooled AudioSource clone together with the reference source it was cloned from.
 * AudioManager hands it out after calling SetPool; callers then play, randomize or tween it and
 * finally call Return to send it back to its pool. Reset stops and deactivates it and copies
 * settings back from the reference, so the next user starts from the reference state. Dispose
 * destroys the clone.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Utils;
using UnityEngine;

namespace Pellabex.Parzival.Audio
{
	/// <summary>
	/// Poolable container for audio source
	/// </summary>
	public class PoolableAudioSource : IPoolable
	{
		public AudioSource Source { get; }
		private readonly AudioSource referenceSource;
		/// <summary>
		/// Set by MarkAsDirty. When true, Reset also restores the less common spatial and effect
		/// settings, so a caller that changes any property outside ResetSource's basic block must
		/// call MarkAsDirty.
		/// </summary>
		private bool _isDirty;
		/// <summary>
		/// Null until SetPool is called; Return dereferences it.
		/// </summary>
		private PoolManager pool;

		private GoTween panTween;
		private GoTween pitchTween;
		private GoTween volumeTween;

		public PoolableAudioSource(AudioSource source, AudioSource referenceSource)
		{
			this.referenceSource = referenceSource;
			Source = source;
		}

		public void SetPool(PoolManager poolManager)
		{
			pool = poolManager;
		}

		/// <summary>
		/// Play single clip
		/// </summary>
		public void PlaySingle(AudioClip audioClip)
		{
			Source.clip = audioClip;
			// Every play method renames the GameObject after the clip, so audioClip must not be
			// null.
			Source.gameObject.name = audioClip.name;
			Source.loop = false;
			Source.Play();
		}

		public void Play(AudioClip audioClip, bool loop = false)
		{
			Source.clip = audioClip;
			Source.gameObject.name = audioClip.name;
			Source.loop = loop;
			Source.Play();
		}

		public void PlayDelayed(AudioClip audioClip, float delay = 0, bool loop = false)
		{
			Source.clip = audioClip;
			Source.gameObject.name = audioClip.name;
			Source.loop = loop;
			Source.PlayDelayed(delay);
		}

		public void PlayScheduled(AudioClip audioClip, double time = 0, bool loop = false)
		{
			Source.clip = audioClip;
			Source.gameObject.name = audioClip.name;
			Source.loop = loop;
			Source.PlayScheduled(time);
		}

		public void Stop()
		{
			Source.Stop();
		}

		public void Pause()
		{
			Source.Pause();
		}

		public void Resume()
		{
			Source.UnPause();
		}

		// Stereo
		public float RandomizePan(float minPan, float maxPan)
		{
			// Returns the value read back from the source rather than the raw random draw.
			Source.panStereo = RandomUtils.GetRandom(minPan, maxPan);
			return Source.panStereo;
		}

		// Pitch
		public float RandomizePitch(float minPitch, float maxPitch)
		{
			Source.pitch = RandomUtils.GetRandom(minPitch, maxPitch);
			return Source.pitch;
		}

		public float RandomizeVolume(float minVolume, float maxVolume)
		{
			Source.volume = RandomUtils.GetRandom(minVolume, maxVolume);
			return Source.volume;
		}

		#region Tweening

		// Stereo
		public GoTween TweenPan(float pan, float duration, float delay = 0,
			GoEaseType easeType = GoEaseType.Linear,
			GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate)
		{
			// Only the previous pan tween is destroyed. Pan, pitch and volume tweens can therefore
			// run together, while two tweens never fight over the same property.
			panTween?.destroy();
			panTween = Go.to(Source, duration, new GoTweenConfig()
				.floatProp("panStereo", pan)
				.setDelay(delay)
				.setEaseType(easeType)
				.setUpdateType(updateType));
			return panTween;
		}

		public GoTween TweenPitch(float pitch, float duration, float delay = 0,
			GoEaseType easeType = GoEaseType.Linear,
			GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate)
		{
			pitchTween?.destroy();
			pitchTween = Go.to(Source, duration, new GoTweenConfig()
				.floatProp("pitch", pitch)
				.setDelay(delay)
				.setEaseType(easeType)
				.setUpdateType(updateType));
			return pitchTween;
		}

		public GoTween TweenVolume(float volume, float duration, float delay = 0,
			GoEaseType easeType = GoEaseType.Linear,
			GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate)
		{
			volumeTween?.destroy();
			volumeTween = Go.to(Source, duration, new GoTweenConfig()
				.floatProp("volume", volume)
				.setDelay(delay)
				.setEaseType(easeType)
				.setUpdateType(updateType));
			return volumeTween;
		}

		#endregion

		public void MarkAsDirty()
		{
			_isDirty = true;
		}

		public void Reset()
		{
			// Kills every tween targeting the source, including ones not held in the three fields.
			// The instance id in the name keeps idle pooled objects distinguishable in the
			// hierarchy.
			Go.killAllTweensWithTarget(Source);
			Source.gameObject.name = "PoolableAudioSource:" + Source.GetInstanceID();
			Source.Stop();
			// Deactivated while pooled; AudioManager.GetAudioSource reactivates it.
			Source.gameObject.SetActive(false);
			ResetSource(_isDirty);
		}

		public void Dispose()
		{
			Go.killAllTweensWithTarget(Source);
			Source.Stop();
			// Object.Destroy takes effect at the end of the frame, and after Dispose this wrapper
			// must not be reused.
			Object.Destroy(Source.gameObject);
		}

		public void Return()
		{
			// Throws if SetPool was never called.
			pool.Return(this);
		}

		public void ResetSource(bool isDirty)
		{
			Source.clip = null;
			// Re-enables the component in case a user disabled it.
			Source.enabled = true;

			// Basic stuff
			Source.loop = referenceSource.loop;
			Source.panStereo = referenceSource.panStereo;
			Source.pitch = referenceSource.pitch;
			// Both lines rewind the playback position: time in seconds, timeSamples in PCM
			// samples.
			Source.time = 0;
			Source.timeSamples = 0;
			Source.volume = referenceSource.volume;
			Source.outputAudioMixerGroup = referenceSource.outputAudioMixerGroup;
			Source.priority = referenceSource.priority;

			// Rest of these not used very often, so only reset if source has been modified (vast majority should stay false)
			if (!isDirty)
			{
				return;
			}

			Source.bypassEffects = referenceSource.bypassEffects;
			Source.bypassListenerEffects = referenceSource.bypassListenerEffects;
			Source.bypassReverbZones = referenceSource.bypassReverbZones;
			Source.dopplerLevel = referenceSource.dopplerLevel;
			Source.ignoreListenerPause = referenceSource.ignoreListenerPause;
			Source.ignoreListenerVolume = referenceSource.ignoreListenerVolume;
			Source.maxDistance = referenceSource.maxDistance;
			Source.minDistance = referenceSource.minDistance;
			Source.mute = referenceSource.mute;
			Source.playOnAwake = referenceSource.playOnAwake;
			Source.reverbZoneMix = referenceSource.reverbZoneMix;
			Source.rolloffMode = referenceSource.rolloffMode;
			Source.spatialBlend = referenceSource.spatialBlend;
			Source.spatialize = referenceSource.spatialize;
			Source.spatializePostEffects = referenceSource.spatializePostEffects;
			Source.spread = referenceSource.spread;
			// Component.tag sets the tag of the whole GameObject, not only of the AudioSource.
			Source.tag = referenceSource.tag;
			Source.velocityUpdateMode = referenceSource.velocityUpdateMode;
		}
	}
}

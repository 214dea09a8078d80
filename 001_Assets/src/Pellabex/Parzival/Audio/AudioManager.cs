/*
 * Plays audio clips through three pools of cloned AudioSources (music, 2D and 3D) and drives an
 * AudioMixer's exposed parameters. Init builds each pool from a reference source placed under a
 * child object of this manager. Every Play variant takes a source from the chosen pool, records
 * that pool on it so it can be returned, starts playback, and routes it to a mixer group found by
 * path and cached. Clips come from the AssetManager by key, or from Resources either synchronously
 * or through a coroutine on CoroutineManager, and can be cached back under the key. Init must run
 * before any play call, and the async paths need a live CoroutineManager.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using UnityEngine;
using UnityEngine.Audio;

namespace Pellabex.Parzival.Audio
{
	public class AudioManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake with no check, so if more than one manager exists, the one whose Awake ran
		/// last is the one held here.
		/// </summary>
		public static AudioManager Instance { get; private set; }

		/// <summary>
		/// The three pools stay null until Init runs, and GetAudioSource and every Play overload
		/// dereference them.
		/// </summary>
		public Pooling.PoolManager MusicAudioSourcePoolManager { get; private set; }
		public Pooling.PoolManager ThreeDAudioSourcePoolManager { get; private set; }
		public Pooling.PoolManager TwoDAudioSourcePoolManager { get; private set; }

		[SerializeField] private AudioMixer audioMixer;
		[SerializeField] private AudioSource musicReferenceSource;
		[SerializeField] private AudioSource twoDReferenceSource;
		[SerializeField] private AudioSource threeDReferenceSource;

		/// <summary>
		/// Cache of FindGroup lookups keyed by group path. Misses are stored as null, so a path
		/// that matches nothing is searched in the mixer only once.
		/// </summary>
		private readonly global::System.Collections.Generic.Dictionary<string, AudioMixerGroup> groupNameToInstance =
			new global::System.Collections.Generic.Dictionary<string, AudioMixerGroup>();

		public float MasterPitch
		{
			get
			{
				// The value is read straight from the mixer with no unit conversion, unlike
				// GetGroupVolume. A parameter that is not exposed yields 0 and a warning rather
				// than an exception.
				if (!audioMixer.GetFloat("MasterPitch", out float value))
				{
					Debug.LogWarning("AudioManager.MasterPitch missing exposed AudioMixer parameter MasterPitch");
					return 0f;
				}

				return value;
			}
			// The bool returned by SetFloat is ignored, so writing an unexposed parameter fails
			// silently. TweenPitch animates this property, so each tween step passes through here.
			set { audioMixer.SetFloat("MasterPitch", value); }
		}

		public float GetMasterPitch()
		{
			return MasterPitch;
		}

		public void SetMasterPitch(float masterPitch)
		{
			MasterPitch = masterPitch;
		}

		public float MasterVolume
		{
			get
			{
				// Raw mixer value, passed through without the decibel conversion the group volume
				// methods apply. TweenVolume drives this same value.
				if (!audioMixer.GetFloat("MasterVolume", out float value))
				{
					Debug.LogWarning("AudioManager.MasterVolume missing exposed AudioMixer parameter MasterVolume");
					return 0f;
				}

				return value;
			}
			set { audioMixer.SetFloat("MasterVolume", value); }
		}

		public float GetMasterVolume()
		{
			return MasterVolume;
		}

		public void SetMasterVolume(float masterVolume)
		{
			MasterVolume = masterVolume;
		}

		/// <summary>
		/// We name the parameters according to this, for the purposes of audio settings.
		/// If you wish to use other paramters, you should TweenVolume or use the AudioMixer manually.
		/// E.g. musicVolume, soundVolume, voiceVolume
		/// </summary>
		public float GetGroupVolume(string name)
		{
			if (!audioMixer.GetFloat(name, out float value))
			{
				Debug.LogWarning($"Cannot find exposed volume parameter {name}");
				return 0f;
			}

			// The mixer stores decibels and the result comes back linear. For example, -6 dB gives
			// 10^(-0.3), about 0.501, and 0 dB gives 1.
			return AudioUtils.DecibelToLinear(value);
		}

		/// <summary>
		/// We name the parameters according to this, for the purposes of audio settings.
		/// If you wish to use other paramters, you should TweenVolume or use the AudioMixer manually.
		/// E.g. musicVolume, soundVolume, voiceVolume
		/// </summary>
		public void SetGroupVolume(string parameterName, float volume)
		{
			// The 0.001 floor keeps Log10 finite, since 0 would give negative infinity. The
			// written range is therefore -60 dB (0.001) to 0 dB (1), and 0.5 gives about -6.02 dB.
			// A volume set to 0 reads back as 0.001, not 0.
			volume = Mathf.Clamp(volume, 0.001f, 1f);
			audioMixer.SetFloat(parameterName, Mathf.Log10(volume) * 20f);
		}

		private void Awake()
		{
			Instance = this;
		}

		public void Init(uint initialPoolSize, uint maxPoolSize)
		{
			// The music pool holds a single source (initial and maximum size 1); the 2D and 3D
			// pools use the caller's sizes.
			MusicAudioSourcePoolManager = CreateFactory("music", musicReferenceSource, 1, 1);
			TwoDAudioSourcePoolManager = CreateFactory("twoD", twoDReferenceSource, initialPoolSize, maxPoolSize);
			ThreeDAudioSourcePoolManager = CreateFactory("threeD", threeDReferenceSource, initialPoolSize, maxPoolSize);
		}

		private Pooling.PoolManager CreateFactory(string factoryName, AudioSource referenceSource,
			uint initialPoolSize, uint maxPoolSize)
		{
			// Each pool gets its own child GameObject as the parent of its clones. DontSave keeps
			// it out of saved scenes, and parenting it under this manager means it is destroyed
			// together with the manager.
			GameObject factoryGameObject = new GameObject(factoryName);
			factoryGameObject.hideFlags = HideFlags.DontSave;
			factoryGameObject.transform.SetParent(transform);
			factoryGameObject.transform.localPosition = Vector3.zero;
			AudioSourceFactory factory = new AudioSourceFactory(referenceSource, factoryGameObject.transform);
			// Pool ids follow the pattern audio_manager:<name>_audio_sources, e.g.
			// audio_manager:music_audio_sources. ResetOnReturn is passed as the reset type for
			// returned sources.
			return Pooling.PoolingManager.CreatePoolManager($"audio_manager:{factoryName}_audio_sources", factory,
				Pooling.PoolableResetType.ResetOnReturn, initialPoolSize, maxPoolSize);
		}

		/// <summary>
		/// Requires Init. The casts rely on each pool's factory being the AudioSourceFactory built
		/// in CreateFactory, which creates PoolableAudioSource objects.
		/// </summary>
		public PoolableAudioSource GetAudioSource(AudioSourceType audioSourceType)
		{
			PoolableAudioSource poolableAudioSource;
			switch (audioSourceType)
			{
				case AudioSourceType.Music:
					poolableAudioSource = (PoolableAudioSource) MusicAudioSourcePoolManager.Get();
					// SetPool records which pool the source came from, so
					// PoolableAudioSource.Return sends it back to that same pool.
					poolableAudioSource.SetPool(MusicAudioSourcePoolManager);
					break;
				case AudioSourceType.Default:
					poolableAudioSource = (PoolableAudioSource) TwoDAudioSourcePoolManager.Get();
					poolableAudioSource.SetPool(TwoDAudioSourcePoolManager);
					break;
				case AudioSourceType.ThreeD:
					poolableAudioSource = (PoolableAudioSource) ThreeDAudioSourcePoolManager.Get();
					poolableAudioSource.SetPool(ThreeDAudioSourcePoolManager);
					break;
				// Any enum value not listed falls back to the 2D pool, the same as Default.
				default:
					poolableAudioSource = (PoolableAudioSource) TwoDAudioSourcePoolManager.Get();
					poolableAudioSource.SetPool(TwoDAudioSourcePoolManager);
					break;
			}

			// Activation is needed because PoolableAudioSource.Reset deactivates the GameObject
			// while it sits in the pool.
			poolableAudioSource.Source.gameObject.SetActive(true);
			return poolableAudioSource;
		}

		public PoolableAudioSource Play(AudioClip audioClip, AudioSourceType audioSourceType, string groupName = null,
			bool loop = false, int priority = -1)
		{
			PoolableAudioSource audioSource = GetAudioSource(audioSourceType);
			// -1 means keep the priority the source already has, which ResetSource copies from the
			// reference. 0 and above override it.
			if (priority > -1)
			{
				audioSource.Source.priority = priority;
			}

			// Playback starts before the mixer group is assigned. When groupName is null the
			// clip's name is tried as a group path, and if nothing matches, the source keeps its
			// current output group.
			audioSource.Play(audioClip, loop);
			ApplyGroupToSource(groupName ?? audioClip.name, audioSource);
			return audioSource;
		}

		private void ApplyGroupToSource(string groupName, PoolableAudioSource audioSource)
		{
			AudioMixerGroup source = FindGroup(groupName);
			if (source != null)
			{
				audioSource.Source.outputAudioMixerGroup = source;
			}
		}

		public AudioMixerGroup FindGroup(string groupPath)
		{
			// Null is returned before touching the cache because a Dictionary key cannot be null.
			if (groupPath == null)
			{
				return null;
			}

			if (groupNameToInstance.ContainsKey(groupPath))
			{
				return groupNameToInstance[groupPath];
			}

			// FindMatchingGroups can return several groups for one path; only the first is used
			// and cached.
			AudioMixerGroup[] matchingGroups = audioMixer.FindMatchingGroups(groupPath);
			if (matchingGroups.Length > 0)
			{
				groupNameToInstance.Add(groupPath, matchingGroups[0]);
				return matchingGroups[0];
			}

			groupNameToInstance.Add(groupPath, null);
			return null;
		}

		public PoolableAudioSource Play(string assetKey, AudioSourceType audioSourceType, string groupName = null,
			bool loop = false, int priority = -1)
		{
			// Returns null without playing anything when the key is not in the AssetManager.
			return Assets.AssetManager.HasObject<AudioClip>(assetKey)
				? Play(Assets.AssetManager.GetObject<AudioClip>(assetKey), audioSourceType, groupName, loop, priority)
				: null;
		}

		public PoolableAudioSource PlayAssetOrPrefab(string assetKey, AudioSourceType audioSourceType, string groupName,
			string prefabPath, bool loop = false, bool cache = true)
		{
			// The AssetManager is checked first; prefabPath is only read on a miss.
			if (Assets.AssetManager.HasObject<AudioClip>(assetKey))
			{
				// This path passes no priority, so the source keeps its existing priority.
				return Play(assetKey, audioSourceType, groupName, loop);
			}

			// Synchronous Resources load. A null result, e.g. from a wrong path, returns null and
			// plays nothing.
			AudioClip audioClip = Resources.Load<AudioClip>(prefabPath);

			if (audioClip == null)
			{
				return null;
			}

			if (cache)
			{
				// Caching under assetKey makes the next call with the same key take the
				// AssetManager branch above instead of loading again.
				Assets.AssetManager.CacheObject(assetKey, audioClip);
			}

			return Play(audioClip, audioSourceType, groupName, loop);
		}

		/// <summary>
		/// Returns nothing, so callers cannot stop or tween the resulting source. On a miss the
		/// load runs as a coroutine on CoroutineManager.Instance, which must exist.
		/// </summary>
		public void PlayAssetOrPrefabAsync(string assetKey, AudioSourceType audioSourceType, string groupName,
			string prefabPath, bool loop = false,
			bool cache = true)
		{
			if (Assets.AssetManager.HasObject<AudioClip>(assetKey))
			{
				Play(assetKey, audioSourceType, groupName, loop);
				return;
			}

			CoroutineManager.Instance.StartExternalCoroutine(PlayPrefabAsync(prefabPath, audioSourceType, groupName, loop,
				cache, assetKey));
		}

		public IEnumerator PlayPrefabAsync(string prefabPath, AudioSourceType audioSourceType, string groupName,
			bool loop = false, bool cache = true,
			string assetKey = "")
		{
			ResourceRequest resourceRequest = Resources.LoadAsync<AudioClip>(prefabPath);
			// Suspends until the Resources load completes. A clip that fails to load ends the
			// coroutine without playing or logging.
			yield return resourceRequest;
			AudioClip audioClip = resourceRequest.asset as AudioClip;
			if (audioClip == null)
			{
				yield break;
			}

			if (cache)
			{
				Assets.AssetManager.CacheObject(assetKey, audioClip);
			}

			Play(audioClip, audioSourceType, groupName, loop);
		}

		/// <summary>
		/// delay is in seconds and goes to AudioSource.PlayDelayed. Priority cannot be set on this
		/// path.
		/// </summary>
		public PoolableAudioSource PlayDelayed(AudioClip audioClip, AudioSourceType audioSourceType,
			string groupName = null, float delay = 0, bool loop = false)
		{
			PoolableAudioSource audioSource = GetAudioSource(audioSourceType);
			audioSource.PlayDelayed(audioClip, delay, loop);
			ApplyGroupToSource(groupName ?? audioClip.name, audioSource);
			return audioSource;
		}

		public PoolableAudioSource PlayDelayed(string assetKey, AudioSourceType audioSourceType,
			string groupName = null, float delay = 0, bool loop = false)
		{
			return Assets.AssetManager.HasObject<AudioClip>(assetKey)
				? PlayDelayed(Assets.AssetManager.GetObject<AudioClip>(assetKey), audioSourceType, groupName, delay, loop)
				: null;
		}

		/// <summary>
		/// Same flow as PlayAssetOrPrefab, but in this overload prefabPath comes before
		/// audioSourceType in the parameter order.
		/// </summary>
		public PoolableAudioSource PlayAssetOrPrefabDelayed(string assetKey, string prefabPath,
			AudioSourceType audioSourceType, string groupName, float delay = 0,
			bool loop = false, bool cache = true)
		{
			if (Assets.AssetManager.HasObject<AudioClip>(assetKey))
			{
				return PlayDelayed(assetKey, audioSourceType, groupName, delay, loop);
			}

			AudioClip audioClip = Resources.Load<AudioClip>(prefabPath);

			if (audioClip == null)
			{
				return null;
			}

			if (cache)
			{
				Assets.AssetManager.CacheObject(assetKey, audioClip);
			}

			return PlayDelayed(audioClip, audioSourceType, groupName, delay, loop);
		}

		public void PlayAssetOrPrefabDelayedAsync(string assetKey, string prefabPath,
			AudioSourceType audioSourceType, string groupName, float delay = 0,
			bool loop = false, bool cache = true)
		{
			if (Assets.AssetManager.HasObject<AudioClip>(assetKey))
			{
				PlayDelayed(assetKey, audioSourceType, groupName, delay, loop);
				return;
			}

			CoroutineManager.Instance.StartExternalCoroutine(
				PlayPrefabDelayedAsync(prefabPath, audioSourceType, groupName, delay, loop, cache, assetKey));
		}

		/// <summary>
		/// The delay counts from when the load finishes, because PlayDelayed is only called after
		/// the yield.
		/// </summary>
		public IEnumerator PlayPrefabDelayedAsync(string prefabPath, AudioSourceType audioSourceType,
			string groupName, float delay = 0, bool loop = false,
			bool cache = true, string assetKey = "")
		{
			ResourceRequest resourceRequest = Resources.LoadAsync<AudioClip>(prefabPath);
			yield return resourceRequest;
			AudioClip audioClip = resourceRequest.asset as AudioClip;
			if (audioClip == null)
			{
				yield break;
			}

			if (cache)
			{
				Assets.AssetManager.CacheObject(assetKey, audioClip);
			}

			PlayDelayed(audioClip, audioSourceType, groupName, delay, loop);
		}

		/// <summary>
		/// time is an absolute time on the audio DSP clock (AudioSettings.dspTime), not a delay.
		/// groupName has no default here, unlike in Play and PlayDelayed.
		/// </summary>
		public PoolableAudioSource PlayScheduled(AudioClip audioClip, AudioSourceType audioSourceType,
			string groupName, double time = 0, bool loop = false)
		{
			PoolableAudioSource audioSource = GetAudioSource(audioSourceType);
			audioSource.PlayScheduled(audioClip, time, loop);
			ApplyGroupToSource(groupName ?? audioClip.name, audioSource);
			return audioSource;
		}

		public PoolableAudioSource PlayScheduled(string assetKey, AudioSourceType audioSourceType, string groupName,
			double time = 0, bool loop = false)
		{
			return Assets.AssetManager.HasObject<AudioClip>(assetKey)
				? PlayScheduled(Assets.AssetManager.GetObject<AudioClip>(assetKey), audioSourceType, groupName, time,
					loop)
				: null;
		}

		public PoolableAudioSource PlayAssetOrPrefabScheduled(string assetKey, string prefabPath,
			AudioSourceType audioSourceType, string groupName, double time = 0,
			bool loop = false, bool cache = true)
		{
			if (Assets.AssetManager.HasObject<AudioClip>(assetKey))
			{
				return PlayScheduled(assetKey, audioSourceType, groupName, time, loop);
			}

			AudioClip audioClip = Resources.Load<AudioClip>(prefabPath);

			if (audioClip == null)
			{
				return null;
			}

			if (cache)
			{
				Assets.AssetManager.CacheObject(assetKey, audioClip);
			}

			return PlayScheduled(audioClip, audioSourceType, groupName, time, loop);
		}

		public void PlayAssetOrPrefabScheduledAsync(string assetKey, string prefabPath,
			AudioSourceType audioSourceType, string groupName, double time = 0,
			bool loop = false, bool cache = true)
		{
			if (Assets.AssetManager.HasObject<AudioClip>(assetKey))
			{
				PlayScheduled(assetKey, audioSourceType, groupName, time, loop);
				return;
			}

			CoroutineManager.Instance.StartExternalCoroutine(
				PlayPrefabScheduledAsync(prefabPath, audioSourceType, groupName, time, loop, cache, assetKey));
		}

		public IEnumerator PlayPrefabScheduledAsync(string prefabPath, AudioSourceType audioSourceType,
			string groupName, double time = 0,
			bool loop = false, bool cache = true, string assetKey = "")
		{
			// time is used as given, so the time spent loading is not added to it.
			ResourceRequest resourceRequest = Resources.LoadAsync<AudioClip>(prefabPath);
			yield return resourceRequest;
			AudioClip audioClip = resourceRequest.asset as AudioClip;
			if (audioClip == null)
			{
				yield break;
			}

			if (cache)
			{
				Assets.AssetManager.CacheObject(assetKey, audioClip);
			}

			PlayScheduled(audioClip, audioSourceType, groupName, time, loop);
		}

		public void LoadSoundForRealTime()
		{
		}

		public void UnloadSoundForRealTime()
		{
		}

		public void PlaySoundRealTime()
		{
		}

		#region Tweening

		public GoTween TweenPitch(float pitch, float duration, float delay = 0,
			GoEaseType easeType = GoEaseType.Linear,
			GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate)
		{
			// Tweens this manager's MasterPitch property, so each step reaches the mixer through
			// its setter. The time-scale-independent default keeps the tween running while
			// Time.timeScale is 0.
			return Go.to(this, duration, new GoTweenConfig()
				.floatProp("MasterPitch", pitch)
				.setDelay(delay)
				.setEaseType(easeType)
				.setUpdateType(updateType));
		}

		public GoTween TweenVolume(float volume, float duration, float delay = 0,
			GoEaseType easeType = GoEaseType.Linear,
			GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate)
		{
			// Drives MasterVolume, the raw mixer value, so volume here is in the mixer's own
			// units, not the 0 to 1 range SetGroupVolume takes.
			return Go.to(this, duration, new GoTweenConfig()
				.floatProp("MasterVolume", volume)
				.setDelay(delay)
				.setEaseType(easeType)
				.setUpdateType(updateType));
		}

		#endregion
	}
}

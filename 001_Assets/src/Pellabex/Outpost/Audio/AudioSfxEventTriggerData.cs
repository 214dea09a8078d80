/*
 * Plays one sound effect per Process call, picked at random from a set of asset ids, with an
 * optional delay and optional jitter on delay, volume and pitch, and counts down how many plays
 * remain. Process stores the played source in a field and then starts the Return coroutine. Return
 * captures that field before it waits, so a later Process call cannot change which source it hands
 * back to the two-dimensional pool. OutpostAudioManager calls Process when a registered event
 * fires and drops the trigger once Count reads zero.
 */
using System.Collections;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Coroutines;
using Pellabex.Senso.Utils;
using UnityEngine;

namespace Pellabex.Outpost.Audio
{
    public class AudioSfxEventTrigger
    {
        public string[] AssetIds;
        public float Volume;
        public float Pitch;
        public float Delay;
        /// <summary>
        /// Remaining plays. A negative value means no limit, because Process only decrements
        /// positive values and the manager unregisters the trigger only when it reads zero; for
        /// example, 3 gives three plays.
        /// </summary>
        public int Count;
        public float RandomVolume;
        public float RandomPitch;
        public float RandomDelay;
        public const int Default3DPriority = 200;

        private PoolableAudioSource poolableAudioSource;
        
        public AudioSfxEventTrigger(string[] assetIds, float volume = 1f, float pitch = 1f, float delay = 0f, int count = -1,
            float randomVolume = 0f, float randomPitch = 0f, float randomDelay = 0f)
        {
            AssetIds = assetIds;
            Volume = volume;
            Pitch = pitch;
            Delay = delay;
            Count = count;

            RandomVolume = randomVolume;
            RandomPitch = randomPitch;
            RandomDelay = randomDelay;
        }
        
        public AudioSfxEventTrigger(string assetId, float volume = 1f, float pitch = 1f, float delay = 0f, int count = -1,
            float randomVolume = 0f, float randomPitch = 0f, float randomDelay = 0f)
        {
            AssetIds = new string[] { assetId };
            Volume = volume;
            Pitch = pitch;
            Delay = delay;
            Count = count;
            
            RandomVolume = randomVolume;
            RandomPitch = randomPitch;
            RandomDelay = randomDelay;
        }

        public PoolableAudioSource Process()
        {
            // Picks an index by flooring Random.value times the array length; a single id skips
            // the random draw.
            string audioId = AssetIds.Length == 1 ? AssetIds[0] : AssetIds[Mathf.FloorToInt(Random.value * AssetIds.Length)];
            if (Mathf.Approximately(Delay, 0f))
            {
                poolableAudioSource = AudioManager.Instance.Play(audioId, AudioSourceType.Default, null, false, -1);
                // Hands the source back to the pool half a second after the clip would finish.
                CoroutineManager.Instance.StartExternalCoroutine(Return(poolableAudioSource.Source.clip.length + 0.5f));
            }
            else
            {
                float rndDelay = Delay;
                if (!Mathf.Approximately(RandomDelay, 0f))
                {
                    // Jitters the delay within Delay ± RandomDelay, so 1 ± 0.25 gives 0.75 to 1.25
                    // seconds; the return wait below also adds this delay.
                    rndDelay = RandomUtils.GetRandom(rndDelay - RandomDelay, rndDelay + RandomDelay);
                }
                
                poolableAudioSource = AudioManager.Instance.PlayDelayed(audioId, AudioSourceType.Default, null, rndDelay, false);
                CoroutineManager.Instance.StartExternalCoroutine(Return(poolableAudioSource.Source.clip.length + rndDelay + 0.5f));
            }

            if (!Mathf.Approximately(RandomVolume, 0f))
            {
                // The range is scaled by the global effects volume: Volume 0.8, RandomVolume 0.2
                // and SfxVolume 0.5 give 0.3 to 0.5.
                float minVolume = (Volume - RandomVolume) * OutpostAudioManager.SfxVolume;
                float maxVolume = (Volume + RandomVolume) * OutpostAudioManager.SfxVolume;
                
                poolableAudioSource.RandomizeVolume(minVolume, maxVolume);
            }
            else
            {
                poolableAudioSource.Source.volume = Volume * OutpostAudioManager.SfxVolume;
            }

            if (!Mathf.Approximately(RandomPitch, 0f))
            {
                poolableAudioSource.Source.pitch = Random.Range(Pitch - RandomPitch, Pitch + RandomPitch);
            }
            else
            {
                // With no jitter and a pitch of 1, the source keeps whatever pitch it already has.
                if (!Mathf.Approximately(Pitch, 1f))
                {
                    poolableAudioSource.Source.pitch = Pitch;
                }
            }
            

            if (Count > 0)
            {
                Count--;
            }
            
            return poolableAudioSource;
        }

        public IEnumerator Return(float delay)
        {
            var returnedPoolableAudioSource = poolableAudioSource;
            // A realtime wait, so it is not slowed or stopped by Time.timeScale.
            yield return new WaitForSecondsRealtime(delay);
            
            AudioManager.Instance.TwoDAudioSourcePoolManager.Return(returnedPoolableAudioSource);
        }
    }
}

/*
 * String extensions that play an audio asset by key through the AudioManager singleton and return
 * the PoolableAudioSource it hands back. Each of the three play modes has two overloads. The full
 * overload takes a source type and a group name. The short overload passes AudioSourceType.Default
 * with no group. The delay is a float and the scheduled time a double, matching the AudioManager
 * calls they forward to.
 */
using UnityEngine;

namespace Pellabex.Parzival.Audio
{
    public static class AudioExtensionMethods
    {
        public static PoolableAudioSource AudioPlay(this string assetKey, AudioSourceType audioSourceType, string groupName = null, bool loop = false)
        {
            return AudioManager.Instance.Play(assetKey, audioSourceType, groupName, loop);
        }

        public static PoolableAudioSource AudioPlay(this string assetKey, bool loop = false)
        {
            return AudioManager.Instance.Play(assetKey, AudioSourceType.Default, null, loop);
        }
        
        public static PoolableAudioSource AudioPlayDelayed(this string assetKey, AudioSourceType audioSourceType, string groupName = null, float delay = 0, bool loop = false)
        {
            return AudioManager.Instance.PlayDelayed(assetKey, audioSourceType, groupName, delay, loop);
        }
        
        public static PoolableAudioSource AudioPlayDelayed(this string assetKey, float delay = 0, bool loop = false)
        {
            return AudioManager.Instance.PlayDelayed(assetKey, AudioSourceType.Default, null, delay, loop);
        }
        
        public static PoolableAudioSource AudioPlayScheduled(this string assetKey, AudioSourceType audioSourceType, string groupName = null, double time = 0, bool loop = false)
        {
            return AudioManager.Instance.PlayScheduled(assetKey, audioSourceType, groupName, time, loop);
        }
        
        /// <summary>
        /// The short overloads default time and delay to zero; AudioManager decides what zero
        /// means.
        /// </summary>
        public static PoolableAudioSource AudioPlayScheduled(this string assetKey, double time = 0, bool loop = false)
        {
            return AudioManager.Instance.PlayScheduled(assetKey, AudioSourceType.Default, null, time, loop);
        }
    }
}

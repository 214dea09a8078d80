/*
 * Central game-side audio control that persists the effects and music volumes and forwards them to
 * mixer parameters, plays and fades a single music track, plays one-shot effects and returns them
 * to their pool once they stop, and maps event names to AudioSfxEventTrigger lists. Init must run
 * first: it subscribes to the event manager, caches the AudioListener on the AudioManager object,
 * starts the polling coroutine that reclaims finished effects, and restores saved volumes. Events
 * fired through EventManager reach EventManagerOnEvent, which processes every trigger registered
 * for that name and unregisters exhausted ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using UnityEngine;

namespace Pellabex.Outpost.Audio
{
    public static class OutpostAudioManager
    {
        public static float SfxVolume
        {
            get { return sfxVolume; }
            // Each assignment pushes the value to the mixer's exposed SfxVolume parameter and
            // writes it to PlayerPrefs at once; AudioSfxEventTrigger reads the getter to scale
            // each effect it plays.
            set
            {
                sfxVolume = value;
                AudioManager.Instance.SetGroupVolume("SfxVolume", sfxVolume);

                PlayerPrefs.SetFloat("sfx_volume", sfxVolume);
                PlayerPrefs.Save();
            }
        }
        
        public static float MusicVolume
        {
            get { return musicVolume; }
            // Works the same way as SfxVolume. PlayMusic reads this value when it starts or fades
            // in a track, so a change here updates only the mixer parameter, not the source volume
            // of a track already playing.
            set
            {
                musicVolume = value;
                AudioManager.Instance.SetGroupVolume("MusicVolume", musicVolume);

                PlayerPrefs.SetFloat("music_volume", musicVolume);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Mixer group paths, resolved through AudioManager.FindGroup on every read of GameGroup
        /// and UIGroup.
        /// </summary>
        public static string GameGroupId = "Master/Effects/Game";
        public static string UIGroupId = "Master/Effects/UI";
        public static string MusicGroupId = "Master/Music";

        public static UnityEngine.Audio.AudioMixerGroup GameGroup
        {
            get { return AudioManager.Instance.FindGroup(GameGroupId); }
        }
        
        public static UnityEngine.Audio.AudioMixerGroup UIGroup
        {
            get { return AudioManager.Instance.FindGroup(UIGroupId); }
        }

        private static float sfxVolume = 1f;
        private static float musicVolume = 1f;

        private static readonly Dictionary<string, List<AudioSfxEventTrigger>> audioSfxEventTriggerMap = new Dictionary<string, List<AudioSfxEventTrigger>>();
        
        /// <summary>
        /// Holds effects started by PlayEffect until PollEffects sees that they have stopped and
        /// returns them.
        /// </summary>
        private static readonly LinkedList<PoolableAudioSource> activeEffects = new LinkedList<PoolableAudioSource>();
        
        private static readonly WaitForSeconds pollEffectsYield = new WaitForSeconds(0.1f);        
        private static PoolableAudioSource musicPoolableAudioSource;

        private static AudioListener defaultAudioListener;
        
        public static void Init()
        {
            EventManager.Event += EventManagerOnEvent;

            defaultAudioListener = AudioManager.Instance.GetComponent<AudioListener>();
            
            CoroutineManager.Instance.StartExternalCoroutine(PollEffects());

            // Goes through the setters, so restored values (1 when nothing is saved) also reach
            // the mixer and are saved again.
            SfxVolume = PlayerPrefs.GetFloat("sfx_volume", 1f);
            MusicVolume = PlayerPrefs.GetFloat("music_volume", 1f);
        }
        
        private static IEnumerator PollEffects()
        {
            while (true)
            {
                // Loops forever, rescanning the whole list after each 0.1-second wait.
                LinkedListNode<PoolableAudioSource> currentNode = activeEffects.First;
                int c = 0;
                while (currentNode != null)
                {
                    c++;

                    if (!currentNode.Value.Source.isPlaying)
                    {
                        // Next is read before Remove, because a removed node no longer links into
                        // the list.
                        LinkedListNode<PoolableAudioSource> nextNode = currentNode.Next;
                        currentNode.Value.Return();
                        activeEffects.Remove(currentNode);
                        currentNode = nextNode;
                    }
                    else
                    {
                        currentNode = currentNode.Next;
                    }
                }

                yield return pollEffectsYield;

            }
        }

        public static void AddAudioSfxEventTrigger(string eventName, AudioSfxEventTrigger audioSfxEventTrigger)
        {
            // Creates the list on first use; the same trigger may be added twice and will then
            // play twice per event.
            if (!audioSfxEventTriggerMap.ContainsKey(eventName))
            {
                audioSfxEventTriggerMap.Add(eventName, new List<AudioSfxEventTrigger>());
            }
            
            audioSfxEventTriggerMap[eventName].Add(audioSfxEventTrigger);
        }

        public static void RemoveAudioSfxEventTrigger(string eventName, AudioSfxEventTrigger audioSfxEventTrigger)
        {
            if (!audioSfxEventTriggerMap.ContainsKey(eventName))
            {
                return;
            }

            if (!audioSfxEventTriggerMap[eventName].Contains(audioSfxEventTrigger))
            {
                return;
            }

            audioSfxEventTriggerMap[eventName].Remove(audioSfxEventTrigger);

            // Drops empty lists, so the key check in EventManagerOnEvent returns early for events
            // with no triggers left.
            if (audioSfxEventTriggerMap[eventName].Count == 0)
            {
                audioSfxEventTriggerMap.Remove(eventName);
            }
        }
        
        private static void EventManagerOnEvent(string eventName, object source, object data0, object data1)
        {
            if (!audioSfxEventTriggerMap.ContainsKey(eventName))
            {
                return;
            }

            List<AudioSfxEventTrigger> audioSfxEventTriggerList = audioSfxEventTriggerMap[eventName];
            // Walks backwards so that removing the current trigger does not shift the ones still
            // to be visited. A trigger whose Count is 0 after Process, such as one registered with
            // count 1, is removed here.
            for (int i = audioSfxEventTriggerList.Count - 1; i >= 0; i--)
            {
                AudioSfxEventTrigger audioSfxEventTrigger = audioSfxEventTriggerList[i];
                audioSfxEventTrigger.Process();

                if (audioSfxEventTrigger.Count == 0)
                {
                    RemoveAudioSfxEventTrigger(eventName, audioSfxEventTrigger);
                }
            }
        }

        public static void PlayMusic(string assetId, float fade = 0f)
        {
            // Only one music source is tracked, so any current track is stopped at once without a
            // fade.
            if (musicPoolableAudioSource != null)
            {
                StopMusic();
            }

            musicPoolableAudioSource = AudioManager.Instance.Play(assetId, AudioSourceType.Music, null, true, -1);
            // A spatial blend of 0 makes the music fully 2D, unaffected by listener position.
            musicPoolableAudioSource.Source.spatialBlend = 0f;
            
            if (Mathf.Approximately(fade, 0f))
            {
                musicPoolableAudioSource.Source.volume = MusicVolume;
            }
            else
            {
                musicPoolableAudioSource.Source.volume = 0f;
                // Fades in from silence to MusicVolume over fade seconds, using
                // time-scale-independent updates so the fade still advances when the time scale is
                // zero.
                musicPoolableAudioSource.TweenVolume(MusicVolume, fade, 0f, GoEaseType.Linear, GoUpdateType.TimeScaleIndependentUpdate);
            }
        }
        
        public static void StopMusic(float fade = 0f)
        {
            if (musicPoolableAudioSource == null)
            {
                return;
            }

            if (Mathf.Approximately(fade, 0f))
            {
                musicPoolableAudioSource.Stop();
                musicPoolableAudioSource.MarkAsDirty();
                musicPoolableAudioSource.Return();
                musicPoolableAudioSource = null;
            }
            else
            {
                // The field is cleared before the fade so that a following PlayMusic can start a
                // new track while this one fades out. The completion handler returns the captured
                // source, not the field.
                PoolableAudioSource fadingSource = musicPoolableAudioSource;
                musicPoolableAudioSource = null;
                GoTween goTween = fadingSource.TweenVolume(0f, fade, 0f, GoEaseType.Linear, GoUpdateType.TimeScaleIndependentUpdate);
                goTween.setOnCompleteHandler(t => fadingSource.Return());
            }
        }

        public static void PlayEffect(string name, Vector3 position, AudioSourceType sourceType, string groupName = null, int priority = -1)
        {
            PoolableAudioSource audioSource = AudioManager.Instance.Play(name, sourceType, groupName, false, priority);
            audioSource.Source.transform.position = position;
            // Queued for PollEffects, which returns the source to its pool once it stops playing.
            activeEffects.AddLast(audioSource);
        }
        
        public static void PlayUIEffect(string name)
        {
            PlayEffect(name, Vector3.zero, AudioSourceType.Default);
        }
        
        public static void PlayUIEffect(string[] names)
        {
            if (names == null)
            {
                return;
            }
            
            // Random.Range with ints excludes the upper bound, so for a non-empty array the drawn
            // index stays below names.Length; a null array plays nothing.
            PlayUIEffect(names[UnityEngine.Random.Range(0, names.Length)]);
        }
        
        public static void PlayGameEffect(string name, Vector3 position, string groupName = null, int priority = -1)
        {
            PlayEffect(name, position, AudioSourceType.ThreeD, groupName, priority);
        }

        public static void PlayGameEffect(string[] names, Vector3 position, string groupName = null, int priority = -1)
        {
            if (names == null)
            {
                return;
            }
            
            PlayGameEffect(names[UnityEngine.Random.Range(0, names.Length)], position, groupName, priority);
        }

        public static void DisableDefaultAudioListener()
        {
            // Switches off the listener cached by Init; EnableDefaultAudioListener turns it back
            // on.
            defaultAudioListener.enabled = false;
        }

        public static void EnableDefaultAudioListener()
        {
            if (defaultAudioListener != null)
            {
                defaultAudioListener.enabled = true;
            }
        }
    }
}

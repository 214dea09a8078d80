/*
 * Runs a matchmaking cutscene in two phases around a supplied mercenary. PlayLoop swaps the
 * mercenary into the loop timeline's Mercenary binding, retargets cameras aimed at the hips and
 * loops that timeline. PlayTransition then waits for the next fifth of the loop to end, rebinds
 * the mercenary into the transition timeline and plays it once. When the director pauses during
 * the transition, the state becomes End and TransitionComplete is raised. PlayLoop must come
 * before PlayTransition, because the step length and the mercenary are set there.
 */
using Cinemachine;
using Pellabex.Outpost.Graphics;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

namespace Pellabex.Outpost.Cutscene
{
    [RequireComponent(typeof(PlayableDirector))]
    public class MatchmakingCutsceneController : MonoBehaviour
    {
        public delegate void TransitionCompleteEventHandler();

        public event TransitionCompleteEventHandler TransitionComplete;

        [SerializeField] private TimelineAsset loopTimeline;
        [SerializeField] private TimelineAsset transitionTimeline;

        private enum State
        {
            Waiting,
            Loop,
            WaitForLoop,
            Transition,
            End
        }

        /// <summary>
        /// Moves from Waiting to Loop, WaitForLoop, Transition and End; Update acts only in
        /// WaitForLoop and Transition.
        /// </summary>
        private State state;

        private PlayableDirector playableDirector;

        /// <summary>
        /// A fifth of the loop timeline's duration; the transition may only start on one of these
        /// boundaries.
        /// </summary>
        private double loopStepDuration;

        private double waitForLoopTimeRemaining;
        private GameObject replaceMercenary;
        private Transform trackingObject;

        [SerializeField] private Transform objectToTrack;
        private GameObject oldObject;

        public void PlayLoop(GameObject mercenary)
        {
            // Kept so the same mercenary can be rebound into the transition timeline later.
            replaceMercenary = mercenary;
            SetupMercenaryMaterials(mercenary);
            InitialiseMercenary(mercenary, loopTimeline);
            RemapCameras(mercenary);
            OnStartLoop(loopTimeline);
        }

        public void PlayTransition()
        {
            OnLoopComplete();
        }

        private void Awake()
        {
            playableDirector = GetComponent<PlayableDirector>();
        }

        private void Update()
        {
            switch (state)
            {
                case State.Transition:
                {
                    if (playableDirector.state == PlayState.Paused)
                    {
                        OnTransitionComplete();
                    }

                    break;
                }
                case State.WaitForLoop:
                {
                    // The check comes before the decrement, so the transition starts on the first
                    // frame after the remaining time has reached zero or below.
                    if (waitForLoopTimeRemaining <= 0)
                    {
                        OnWaitForLoopComplete();
                    }
                    else
                    {
                        waitForLoopTimeRemaining -= Time.deltaTime;
                    }

                    break;
                }
            }
        }

        private void OnWaitForLoopComplete()
        {
            state = State.Transition;
            InitialiseMercenary(replaceMercenary, transitionTimeline);
            // The Transition case reads a pause as the end of this non-wrapping play.
            playableDirector.Play(transitionTimeline, DirectorWrapMode.None);
        }

        private void OnTransitionComplete()
        {
            state = State.End;

            if (TransitionComplete == null)
            {
                return;
            }

            TransitionComplete();
        }

        private void OnLoopComplete()
        {
            state = State.WaitForLoop;
            // Time left until the next step boundary: with a 10 s loop the step is 2 s, and at
            // director time 7.3 s, 7.3 % 2 = 1.3, leaving 0.7 s. Exactly on a boundary it waits a
            // whole step.
            waitForLoopTimeRemaining = loopStepDuration - (playableDirector.time % loopStepDuration);
        }

        private void OnStartLoop(TimelineAsset timelineAsset)
        {
            loopStepDuration = timelineAsset.duration / 5;
            state = State.Loop;
            // Loop wrap mode restarts the timeline at its end, so director time stays within one
            // loop length.
            playableDirector.Play(timelineAsset, DirectorWrapMode.Loop);
        }

        private void SetupMercenaryMaterials(GameObject mercenary)
        {
            var skinnedMeshRendererGameObjects = mercenary.GetComponentsInChildren<SkinnedMeshRenderer>();

            foreach (var skinnedMeshRenderer in skinnedMeshRendererGameObjects)
            {
                var material = skinnedMeshRenderer.material;
                material.shader = Shader.Find("Outpost/Character/Mercenary Meta");
                material.EnableKeyword(ShaderKeywords.PixelLight);
                material.SetFloat(ShaderProperties.UseSpecMap, 1f);
                material.SetFloat(ShaderProperties.UsePixelLight, 1f);
                material.EnableKeyword(ShaderKeywords.SpecGlossMapOn);
                material.SetFloat(ShaderProperties.OutlineThickness, 0f);
                skinnedMeshRenderer.updateWhenOffscreen = true;
            }
        }

        private void InitialiseMercenary(GameObject mercenary, TimelineAsset timelineAsset)
        {
            foreach (var playableBinding in timelineAsset.outputs)
            {
                if (playableBinding.streamName != "Mercenary")
                {
                    continue;
                }

                // Each call overwrites oldObject with that timeline's placeholder; RemapCameras
                // reads it, so RemapCameras must follow the loop's initialisation.
                oldObject = playableDirector.GetGenericBinding(playableBinding.sourceObject) as GameObject;
                mercenary.GetComponent<Animator>().runtimeAnimatorController = null;
                mercenary.transform.SetParent(oldObject.transform.parent);
                mercenary.transform.localPosition = oldObject.transform.localPosition;
                mercenary.transform.localRotation = oldObject.transform.localRotation;
                mercenary.transform.localScale = oldObject.transform.localScale;
                playableDirector.SetGenericBinding(playableBinding.sourceObject, mercenary);
                // The placeholder is hidden only after its binding has been handed to the
                // mercenary.
                oldObject.SetActive(false);
                break;
            }
        }

        private void RemapCameras(GameObject mercenary)
        {
            Transform oldTransform = oldObject.transform.FindNameContainsRecursive("hips");
            Transform newTransform = mercenary.transform.FindNameContainsRecursive("hips");

            // Hips are found by a name containing "hips"; the mercenary's hips become the
            // transform that LateUpdate drives.
            trackingObject = newTransform;

            var cameras = GetComponentsInChildren<CinemachineVirtualCamera>();

            foreach (var camera in cameras)
            {
                if (camera.LookAt == oldTransform)
                {
                    camera.LookAt = newTransform;
                }
            }
        }

        private void LateUpdate()
        {
            if (trackingObject == null || objectToTrack == null)
            {
                return;
            }

            // Applied after animation each frame, so this pose replaces the timeline's pose on the
            // mercenary's hips during both the loop and the transition.
            trackingObject.localPosition = objectToTrack.localPosition;
            trackingObject.localRotation = objectToTrack.localRotation;
            trackingObject.localScale = objectToTrack.localScale;
        }
    }
}

/*
 * Plays a timeline cutscene once, with a supplied mercenary in place of the timeline's placeholder
 * character. Play restyles the mercenary's materials, swaps it into the "Mercenary" track binding,
 * points virtual cameras at its hips and starts the director. Update then watches for the director
 * to pause and raises CutsceneFinished. InitialiseMercenary must run before RemapCameras because
 * it records the placeholder in oldObject. Each LateUpdate copies a scene transform's local pose
 * onto the mercenary's hips.
 */
using Cinemachine;
using Pellabex.Outpost.Graphics;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Pellabex.Outpost.Cutscene
{
    [RequireComponent(typeof(PlayableDirector))]
    public class CutsceneController : MonoBehaviour
    {
        public delegate void CutsceneFinishedEventHandler(CutsceneController cutsceneController);

        public event CutsceneFinishedEventHandler CutsceneFinished;

        private enum State
        {
            Waiting,
            Playing,
            End,
        }

        /// <summary>
        /// Starts as Waiting, the enum's zero value, and only moves forward to Playing and then
        /// End, so a controller plays at most once.
        /// </summary>
        private State state;

        private PlayableDirector playableDirector;
        private GameObject oldObject;
        [SerializeField] private Transform objectToTrack;
        private Transform trackingObject;

        private void Awake()
        {
            playableDirector = GetComponent<PlayableDirector>();
        }

        public void Play(GameObject mercenary)
        {
            if (state != State.Waiting)
            {
                return;
            }

            SetupMercenaryMaterials(mercenary);
            InitialiseMercenary(mercenary, playableDirector.playableAsset as TimelineAsset);
            RemapCameras(mercenary);

            OnStartPlay();
        }

        private void Update()
        {
            if (state == State.Playing)
            {
                // A pause after play has started is read as the timeline having finished.
                if (playableDirector.state == PlayState.Paused)
                {
                    OnComplete();
                }
            }
        }

        private void OnComplete()
        {
            state = State.End;

            if (CutsceneFinished != null)
            {
                CutsceneFinished(this);
            }
        }

        private void OnStartPlay()
        {
            state = State.Playing;
            playableDirector.Play();
        }

        private void SetupMercenaryMaterials(GameObject mercenary)
        {
            var skinnedMeshRendererGameObjects = mercenary.GetComponentsInChildren<SkinnedMeshRenderer>();

            foreach (var skinnedMeshRenderer in skinnedMeshRendererGameObjects)
            {
                // Reading material on the renderer gives that renderer its own material instance,
                // so the shader changes do not alter the shared asset.
                var material = skinnedMeshRenderer.material;
                material.shader = Shader.Find("Outpost/Character/Mercenary Meta");
                material.EnableKeyword(ShaderKeywords.PixelLight);
                material.SetFloat(ShaderProperties.UseSpecMap, 1f);
                material.SetFloat(ShaderProperties.UsePixelLight, 1f);
                material.EnableKeyword(ShaderKeywords.SpecGlossMapOn);
                material.SetFloat(ShaderProperties.OutlineThickness, 0f);
                // Keeps skinning updated even while the renderer is off screen.
                skinnedMeshRenderer.updateWhenOffscreen = true;
            }
        }

        private void InitialiseMercenary(GameObject mercenary, TimelineAsset timelineAsset)
        {
            foreach (var playableBinding in timelineAsset.outputs)
            {
                // Only the first output named Mercenary is rebound; the loop breaks right after
                // it.
                if (playableBinding.streamName != "Mercenary")
                {
                    continue;
                }

                oldObject = playableDirector.GetGenericBinding(playableBinding.sourceObject) as GameObject;

                oldObject.SetActive(false);
                
                // Clearing the controller leaves the Animator to be driven by the timeline track
                // it is bound to.
                mercenary.GetComponent<Animator>().runtimeAnimatorController = null;
                // Parent and local pose are copied so the mercenary sits exactly where the
                // placeholder stood.
                mercenary.transform.SetParent(oldObject.transform.parent);
                mercenary.transform.localPosition = oldObject.transform.localPosition;
                mercenary.transform.localRotation = oldObject.transform.localRotation;
                mercenary.transform.localScale = oldObject.transform.localScale;
                playableDirector.SetGenericBinding(playableBinding.sourceObject, mercenary);
                break;
            }
        }

        private void RemapCameras(GameObject mercenary)
        {
            Transform oldTransform = oldObject.transform.FindNameContainsRecursive("hips");
            Transform newTransform = mercenary.transform.FindNameContainsRecursive("hips");

            trackingObject = newTransform;
            
            var cameras = GetComponentsInChildren<CinemachineVirtualCamera>();

            foreach (var camera in cameras)
            {
                // Only virtual cameras under this object that were aimed at the placeholder's hips
                // are retargeted; the others keep their LookAt.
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

            // Runs after animation each frame, so the tracked pose overrides whatever the timeline
            // set on the hips.
            trackingObject.localPosition = objectToTrack.localPosition;
            trackingObject.localRotation = objectToTrack.localRotation;
            trackingObject.localScale = objectToTrack.localScale;
        }
    }
}

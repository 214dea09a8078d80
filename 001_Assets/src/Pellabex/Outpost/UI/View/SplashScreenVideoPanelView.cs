/*
 * Plays an intro video inside a UI panel and controls which parts of the panel are visible. Init,
 * run from Awake, first hides every header, background and video element. It then starts two
 * coroutines through CoroutineManager: one stops, prepares and plays the VideoPlayer, and the
 * other hides a spinner after a fixed timeout. Show and Hide toggle the same elements, and Show
 * displays a fallback object while no video is playing. OnDestroy stops playback and clears the
 * player reference, which the playback coroutine tests after each wait so it can exit.
 */
using System.Collections;
using Pellabex.Outpost.Bootstrap;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Pellabex.Outpost.UI.View
{
    public class SplashScreenVideoPanelView : BaseUIView
    {
        #region Inspector

        [SerializeField]
        private Image[] headerImages;

        [SerializeField]
        private TMP_Text[] headerTexts;

        [SerializeField]
        private GameObject videoImageBackground;

        [SerializeField]
        private UnityEngine.Video.VideoPlayer videoPlayer;

        [SerializeField]
        private RawImage videoTargetImage;

        /// <summary>
        /// Tint for the video image while no frame is ready. It is applied in Awake, restored by
        /// StopVideo, and replaced by white once the video is prepared.
        /// </summary>
        [SerializeField]
        private Color videoTargetImageColor;

        [SerializeField]
        private GameObject videoImageFallbackGameObject;

        [SerializeField]
        private GameObject spinningTimerGameObject;

        #endregion

        #region Static

        /// <summary>
        /// Seconds before the spinner is hidden, whether or not the video has started by then.
        /// </summary>
        private const float PlayVideoFallbackTimeout = 5;

        #endregion

        #region Overrides

        protected override void Awake()
        {
            base.Awake();

            Init(gameObject.name, null);

            videoTargetImage.color = videoTargetImageColor;
        }

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            Hide();

            PlayVideo();
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);

            foreach (Image headerImage in headerImages)
            {
                headerImage.enabled = false;
            }

            foreach (TMP_Text headerText in headerTexts)
            {
                headerText.enabled = false;
            }

            videoImageBackground.SetActive(false);

            videoTargetImage.enabled = false;
            videoImageFallbackGameObject.SetActive(false);
        }

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);

            foreach (Image headerImage in headerImages)
            {
                headerImage.enabled = true;
            }

            foreach (TMP_Text headerText in headerTexts)
            {
                headerText.enabled = true;
            }

            videoImageBackground.SetActive(true);

            videoTargetImage.enabled = true;
            // The fallback shows when there is no player or it is not playing yet, for example
            // when Show is called while Prepare is still waiting.
            videoImageFallbackGameObject.SetActive(videoPlayer == null || !videoPlayer.isPlaying);
        }

        public void PlayVideo()
        {
            // begin video playback
            CoroutineManager.Instance.StartExternalCoroutine(InternalPlayVideo());
            
            // hide timer after timeout
            CoroutineManager.Instance.StartExternalCoroutine(DelayedDisableSpinningTimer());
        }

        public void StopVideo()
        {
            videoPlayer.Stop();

            videoTargetImage.color = videoTargetImageColor;
        }

        private IEnumerator InternalPlayVideo()
        {
            yield return null;

            // prepare ui component
            Rect tempRect = videoTargetImage.rectTransform.rect;
            // The anchors collapse to the centre and sizeDelta takes the previous rect size. The
            // image keeps its current size but is now sized by sizeDelta alone, which the aspect
            // step below relies on.
            videoTargetImage.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            videoTargetImage.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            videoTargetImage.rectTransform.sizeDelta = new Vector2(tempRect.width, tempRect.height);

            if (videoPlayer == null)
            {
                yield break;
            }

            // attempt to stop player
            videoPlayer.Stop();
            while (videoPlayer.isPlaying)
            {
                yield return null;
            }

            // Checked again after each wait because OnDestroy may have cleared videoPlayer while
            // this coroutine was suspended.
            if (videoPlayer == null)
            {
                yield break;
            }

            // prepare video
            videoPlayer.playOnAwake = false;
            videoPlayer.Prepare();

            while (!videoPlayer.isPrepared)
            {
                yield return null;
            }

            if (videoPlayer == null)
            {
                yield break;
            }

            videoTargetImage.color = Color.white;
                
            // set texture for playback
            videoTargetImage.texture = videoPlayer.texture;

            // calculate size of video
            Vector2 videoSize = new Vector2(videoPlayer.texture.width, videoPlayer.texture.height);
            // Keeps the height and sets the width from the video's aspect ratio. An image 600 high
            // showing a 1280x720 video becomes about 1066.7 wide.
            videoTargetImage.rectTransform.sizeDelta = new Vector2(videoTargetImage.rectTransform.sizeDelta.y * videoSize.x / videoSize.y,
                videoTargetImage.rectTransform.sizeDelta.y);

            // play video
            videoPlayer.Play();
            
            // The coroutine runs through CoroutineManager, so the view may already be disposed at
            // this point; in that case the fallback is left alone.
            if (!Disposed)
            {
                videoImageFallbackGameObject.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Timeout the spinning timer, which will hide it after a given timespan.
        /// </summary>
        private IEnumerator DelayedDisableSpinningTimer()
        {
            // explicit 5 seconds
            yield return new WaitForSeconds(PlayVideoFallbackTimeout);

            if (!Disposed)
            {
                spinningTimerGameObject.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            // Stop runs before the reference is cleared so the player is halted. Clearing it then
            // ends the playback coroutine at its next null check.
            StopVideo();

            videoPlayer = null;

            base.OnDestroy();
        }

        #endregion
    }
}

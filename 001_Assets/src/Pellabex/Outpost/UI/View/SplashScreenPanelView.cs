/*
 * Drives a loading splash panel from the bootstrap process's static events. It subscribes when
 * initialised, and Awake does that on its own. It shows loading tips once the Config step reports,
 * and turns download progress and completion into a target value for a progress bar. The
 * percentage text jumps to each new value at once, while Update eases the slider toward it every
 * frame. The handlers are removed in OnDestroy, so a destroyed panel stops receiving bootstrap
 * callbacks.
 */
using Pellabex.Outpost.Bootstrap;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class SplashScreenPanelView : BaseUIView
    {
        #region Inspector

        [SerializeField]
        private ProgressTextView progressText;

        [SerializeField]
        private RawImage particleImage;

        [SerializeField]
        private GumSlider progressSlider;

        [SerializeField]
        private GameObject backgroundParticleGameObjectPrefab;

        [SerializeField]
        private GameObject logo;

        [SerializeField]
        private GameObject loadingTipsGameObject;

        #endregion

        #region Static

        /// <summary>
        /// Assigned in Awake to the most recently awakened panel.
        /// </summary>
        public static SplashScreenPanelView Instance;

        #endregion

        #region Private

        /// <summary>
        /// Value the slider currently draws; targetProgress is the value it is moving toward.
        /// </summary>
        private float progress;
        private float targetProgress;

        #endregion

        #region Overrides

        protected override void Awake()
        {
            base.Awake();
            Instance = this;

            Init(gameObject.name, null);
        }

        /// <summary>
        /// Empties the slider without animation so it starts from zero before any progress event
        /// arrives.
        /// </summary>
        protected override void LateAwake()
        {
            base.LateAwake();
            progressSlider.SetFill(0, false);
        }

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            BootstrapManager.BootstrapProgress += BootstrapManagerOnBootstrapProgress;
            BootstrapManager.DownloadProgress += BootstrapManagerOnDownloadProgress;

            BootstrapManager.BootstrapComplete += BootstrapManagerOnBootstrapComplete;
        }

        private void BootstrapManagerOnBootstrapProgress(BootstrapStep step, float time)
        {
            if (step == BootstrapStep.Config)
            {
                loadingTipsGameObject.SetActive(true);
            }
        }

        private void BootstrapManagerOnDownloadProgress(BootstrapStep step, WWW www, float progress)
        {
            UpdateProgress(progress);
        }

        private void BootstrapManagerOnBootstrapComplete()
        {
            UpdateProgress(1);
        }

        /// <summary>
        /// Clamps first, so an out-of-range value such as 1.3 shows as 100% and never pushes the
        /// slider past full.
        /// </summary>
        private void UpdateProgress(float progress)
        {
            progress = Mathf.Clamp01(progress);

            progressText.SetTextProgress(progress);
            targetProgress = progress;
        }

        private void Update()
        {
            // Closes one fifth of the remaining gap each frame. From 0 toward 1 the slider reads
            // 0.2, 0.36, 0.488, approaching the target without landing on it exactly.
            progress += (targetProgress - progress) / 5f;
            progressSlider.SetFill(progress, false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            BootstrapManager.BootstrapProgress -= BootstrapManagerOnBootstrapProgress;
            BootstrapManager.DownloadProgress -= BootstrapManagerOnDownloadProgress;
            BootstrapManager.BootstrapComplete -= BootstrapManagerOnBootstrapComplete;
        }

        #endregion
    }
}

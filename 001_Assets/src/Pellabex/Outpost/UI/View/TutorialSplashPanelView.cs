/*
 * Runs a paged tutorial splash. Init builds a particle background render, creates one
 * page-indicator dot per tutorial panel, localises the texts and shows the first panel. Each
 * background tap or Next click, while the view is Active, advances the page index. Panels that
 * carry a SplashScreenVideoPanelView are shown or hidden through it so their video logic runs;
 * other panels are simply activated or deactivated. Moving past the last panel disables the Next
 * button, dispatches a completion event and raises Complete, and OnDestroy releases the render
 * texture renderer.
 */
using System;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Notifications;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class TutorialSplashPanelView : BaseUIView
    {
        #region Inspector

        [SerializeField]
        private GameObject[] tutorialInfoPanels;

        [SerializeField]
        private GameObject backgroundParticleGameObjectPrefab;

        [SerializeField]
        private RectTransform pageIndicatorContainer;

        [SerializeField]
        private Image pageIndicator;

        [SerializeField]
        private RawImage particleImage;

        [SerializeField]
        private TMP_Text surviveTitleText;

        [SerializeField]
        private TMP_Text surviveBodyText;

        [SerializeField]
        private TMP_Text pickupTitleText;

        [SerializeField]
        private TMP_Text moveShootTitleText;

        [SerializeField]
        private TMP_Text nextButtonText;

        [SerializeField]
        private Button nextButton;

        #endregion

        /// <summary>
        /// Raised once the last panel is passed, with this view as the source. It fires after the
        /// global EventTutorialPanelsComplete dispatch.
        /// </summary>
        public delegate void CompleteEventHandler(TutorialSplashPanelView source);

        public event CompleteEventHandler Complete;
        #region Static

        public const string EventTutorialPanelsComplete = "TutorialSplashPanelView.TutorialPanelsComplete";
        public const string EventTutorialPanelNext = "TutorialSplashPanelView.TutorialPanelNext";

        #endregion

        #region Private

        private UnityEngine.UI.Image[] pageIndicators;
        /// <summary>
        /// Index of the panel on show. It stays within 0..Length-1 while panels are shown and
        /// reaches Length only on completion.
        /// </summary>
        private int tutorialInfoPanelIndex;

        /// <summary>
        /// Indicator tint for the current page; inactive pages use the same white at a third of
        /// this alpha.
        /// </summary>
        private readonly Color ActivePageColor = new Color(1, 1, 1, 0.75f);
        private readonly Color InactivePageColor = new Color(1, 1, 1, 0.25f);

        private int tutorialInfoPanelCounter = 0;
        private const string panelAnalytic = "panelAnalytic";

        private Pellabex.Parzival.Graphics.RenderTextureRenderer renderTextureRenderer;

        #endregion

        #region Overrides

        public override void Init(string id, BaseUIView parent = null)
        {
            base.Init(id, parent);

            renderTextureRenderer = RenderTextureRenderer.
                CreateParticleRenderer(backgroundParticleGameObjectPrefab, particleImage);

            tutorialInfoPanelIndex = 0;

            InitPageIndicators();

            SetLocales();

            ShowCurrentTutorialPanel();

            NotificationManager.TryShowNotificationsPopup();
        }

        private void InitPageIndicators()
        {
            // Creates one indicator per panel from the pageIndicator template under the container.
            // Their order matches tutorialInfoPanels, which ShowCurrentTutorialPanel relies on
            // when it indexes both arrays by i.
            pageIndicators = new Image[tutorialInfoPanels.Length];

            for (int i = 0; i < tutorialInfoPanels.Length; i++)
            {
                Image instance = Instantiate(pageIndicator, pageIndicatorContainer);
                pageIndicators[i] = instance;
            }
        }

        private void SetLocales()
        {
            LocalisationExtensions.ApplyLocale(surviveTitleText, "ftue_survive_title");
            LocalisationExtensions.ApplyLocale(surviveBodyText, "ftue_survive_body");
            LocalisationExtensions.ApplyLocale(pickupTitleText, "ftue_pick_up_title");
            LocalisationExtensions.ApplyLocale(moveShootTitleText, "ftue_move_shoot_title");
            LocalisationExtensions.ApplyLocale(nextButtonText, "next_button_label");
        }

        private void ShowCurrentTutorialPanel()
        {
            // temp solution: assumes multiple tutorialInfoPanels
            if (tutorialInfoPanels.Length <= 1)
            {
                // With zero or one panel nothing is toggled and no indicator is recoloured, so a
                // single panel keeps whatever active state it already had.
                return;
            }

            for (int i = 0; i < tutorialInfoPanels.Length; i++)
            {
                var tutorialInfoPanel = tutorialInfoPanels[i];
                // The modulo leaves the index unchanged here, because NextTutorialPanel only calls
                // this while the index is below Length. With 3 panels and index 1, panel 1 is
                // shown and panels 0 and 2 are hidden.
                bool isActive = i == tutorialInfoPanelIndex % tutorialInfoPanels.Length;

                // attempt to show ui base view, else, use fallback gameobject
                SplashScreenVideoPanelView uiBaseView = tutorialInfoPanel.GetComponent<SplashScreenVideoPanelView>();
                if (uiBaseView)
                {
                    if (isActive)
                    {
                        uiBaseView.Show();
                    }
                    else
                    {
                        uiBaseView.Hide();
                    }
                }
                else
                {
                    tutorialInfoPanel.SetActive(isActive);
                }

                Image pageIndicator = pageIndicators[i];
                pageIndicator.color = isActive ? ActivePageColor : InactivePageColor;
            }
        }

        private void NextTutorialPanel()
        {
            tutorialInfoPanelIndex++;

            // With 3 panels, the third advance takes the index from 2 to 3 and ends the tutorial
            // instead of showing a panel.
            if (tutorialInfoPanelIndex >= tutorialInfoPanels.Length)
            {
                OnTutorialPanelsComplete();
            }
            else
            {
                ShowCurrentTutorialPanel();
                // The payload joins panelAnalytic with the new index, for example "panelAnalytic1"
                // after the first advance.
                EventManager.Dispatch(null, EventTutorialPanelNext, panelAnalytic + tutorialInfoPanelIndex);
            }
        }

        #endregion

        #region UI callbacks

        [JetBrains.Annotations.UsedImplicitlyAttribute]
        public void BackgroundPointerDown()
        {
            if (!Active)
            {
                return;
            }

            NextTutorialPanel();
        }

        [JetBrains.Annotations.UsedImplicitlyAttribute]
        public void NextButtonClick()
        {
            if (!Active)
            {
                return;
            }

            NextTutorialPanel();
        }

        #endregion

        #region Event handlers

        private void OnTutorialPanelsComplete()
        {
            // Disabling the Button component stops further clicks from reaching NextButtonClick.
            nextButton.enabled = false;

            EventManager.Dispatch(null, EventTutorialPanelsComplete);
            if (Complete == null)
                return;
            Complete(this);
        }
        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Destroys the particle renderer created in Init and drops the reference to it.
            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.SafeDestroy();
                renderTextureRenderer = null;
            }

            // Forces a full garbage collection after the renderer has been released.
            System.GC.Collect();
        }
    }
}

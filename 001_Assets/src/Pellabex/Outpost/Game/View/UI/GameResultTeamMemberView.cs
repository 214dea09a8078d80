/*
 * Shows one mercenary in the result panel: Init fills the name, medals, level text and MVP badge.
 * It then looks up the mercenary's class config and creates a render-texture renderer that draws
 * the mercenary into the RawImage, using the victory variant for Win and the loser variant
 * otherwise. A coroutine waits one second and then triggers the defeat or victory animation; Draw
 * and None trigger nothing. If no class is found, the view destroys itself, and OnDestroy removes
 * the renderer's game object.
 */
using System.Collections;

using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Game;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Pellabex.Outpost.Game.View.UI
{
    public class GameResultTeamMemberView : BaseUIView
    {
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text medalText;
        [SerializeField] private TMP_Text levelText;
        [SerializeField] private GameObject mVPGameObject;
        [SerializeField] private TMP_Text mVPText;

        [SerializeField] private Image editorImage;
        [SerializeField] private RawImage image;

        private RenderTextureRenderer renderTextureRenderer;

        public void Init (string id, BaseUIView parent, GameResulMercenaryData gameResultMercenaryData, GameResult gameResult)
        {
            base.Init (id, parent);

            nameText.text = gameResultMercenaryData.Name;
            medalText.text = gameResultMercenaryData.Medals.ToString ();
            LocalisationManager.ApplyFormattedLocaleId (levelText, "mercenary_result_level_text", gameResultMercenaryData.Level);

            // The badge is shown only for the MVP, and its text is only localised in that case.
            mVPGameObject.SetActive (gameResultMercenaryData.MVP);

            if (gameResultMercenaryData.MVP)
            {
                LocalisationManager.ApplyLocaleId (mVPText, "mvp");
            }

            editorImage.gameObject.SetActive(false);
            image.gameObject.SetActive(true);

            // The lookup uses both the class id and the level; a null result ends in
            // self-destruction below.
            var mercenaryClass = ConfigManager.ConfigModel.GetClassById (gameResultMercenaryData.ClassId, gameResultMercenaryData.Level);

            if (mercenaryClass != null)
            {
                // Only Win uses the victory renderer; Lose, Draw and None all use the loser
                // renderer.
                if (gameResult == GameResult.Win)
                {
                    renderTextureRenderer = RenderTextureRenderer.CreateVictoryMercenaryRenderer(mercenaryClass, image, 512, 512, 180, true, true);
                }

                else
                {
                    renderTextureRenderer = RenderTextureRenderer.CreateLoserMercenaryRenderer(mercenaryClass, image, 512, 512, 180);
                }

                // The image is displayed at 400x400 whatever size the renderer produces.
                image.GetComponent<RectTransform> ().sizeDelta = new Vector2 (400, 400);

                StartCoroutine(PlayAnimation(gameResult));
            }

            else
            {
                // The panel's team section still counted this member, so it can stay visible with
                // fewer entries.
                this.SafeDestroy();
            }
        }

        private IEnumerator PlayAnimation (GameResult gameResult)
        {
            // The one-second delay runs before either animation trigger.
            yield return new WaitForSeconds (1.0f);

            // Draw and None fall through the switch, and the coroutine ends without animating.
            switch (gameResult)
            {
                case GameResult.Lose:
                {
                    renderTextureRenderer.TriggerGameResultDefeatAnimation();
                    yield break;
                }

                case GameResult.Win:
                {
                    renderTextureRenderer.TriggerGameResultVictoryAnimation();
                    yield break;
                }
            }


        }

        protected override void OnDestroy ()
        {
            base.OnDestroy ();

            // The renderer's game object lives outside this view and must be destroyed here; it
            // stays null when the class lookup failed.
            if (renderTextureRenderer != null)
            {
                Destroy (renderTextureRenderer.gameObject);
            }
        }
    }
}

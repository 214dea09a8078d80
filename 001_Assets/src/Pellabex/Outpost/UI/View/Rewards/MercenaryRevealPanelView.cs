/*
 * Plays a reveal sequence for a newly granted mercenary. The class model is rendered into a
 * RawImage as a shaking silhouette, then bursts, loses the silhouette and gets a name banner that
 * slides in, and finally the close button appears. Init sets the texts, parks the banner off to
 * the left, builds the tween flow, creates the renderer, starts the first effects and plays the
 * flow, in that order. From flow start, the burst begins at 3 s, the shake stops at 3.13 s, and
 * the banner and completion tweens start at 4.5 s. Completion ends at 5.0 s, which reveals the
 * close button. Closing raises Closed, then destroys the renderer and the GameObject.
 */
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model.Config;
using Pellabex.Senso.Model.Net;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View.Rewards
{
	public class MercenaryRevealPanelView : BaseUIView
	{
		[SerializeField] private RawImage mercenaryImage;
		[SerializeField] private GameObject closeButtonGameObject;
		[SerializeField] private TextMeshProUGUI closeButtonText;
		[SerializeField] private GameObject initialGlowParticles;
		[SerializeField] private GameObject explosionParticles;
		[SerializeField] private RectTransform mercenaryNameBanner;
		[SerializeField] private TextMeshProUGUI mercenaryNameText;
		[SerializeField] private GameObject questionMarksBackground;
		[SerializeField] private Sprite skullSprite;

		private RenderTextureRenderer renderTextureRenderer;
		private RewardMercenaryData rewardMercenaryData;

		private GoTweenFlow tweenFlow;
		
		private const string SilhouetteKeyword = "SILHOUETTE";

		private const float InitialTweenDelay = 3f;

		private const float BurstAnimationDuration = 1.5f;
		private const float ShakeStopDelay = 0.13f;
		private const float MercenaryRevealDuration = 0.5f;
		private const float AnimationEndDelay = 0.5f;
		
		private const float InitialShakeAmount = 0.004f;
		private const float ShakeFallOff = -0.5f;
		private const float BurstShakeAmount = 0.08f;

		public event ClosedEventHandler Closed;

		public void Init(string id, BaseUIView parent, RewardMercenaryData rewardMercenaryData)
		{
			Init(id, parent);
			
			this.rewardMercenaryData = rewardMercenaryData;

			LocalisationManager.ApplyLocaleId(closeButtonText, "reward_panel_close_button");
			
			string mercenaryName = ConfigManager.ConfigModel.GetClassById(rewardMercenaryData.ClassId).NameLocaleId;
			LocalisationManager.ApplyFormattedLocaleId(mercenaryNameText, "mercenary_unlocked_label", LocalisationManager.GetLocale(mercenaryName));
			// Setting x to minus the banner's width moves it one width left. The banner tween
			// later brings it to 0.
			mercenaryNameBanner.anchoredPosition = new Vector2(-mercenaryNameBanner.rect.width, mercenaryNameBanner.anchoredPosition.y);

			closeButtonGameObject.SetActive(false);
			questionMarksBackground.SetActive(true);

			InitTweenChain();
			
			InitSilhouettedMercenary();
			InitInitialEffects();

			StartAnimation();
		}

		private void InitTweenChain()
		{
			tweenFlow = new GoTweenFlow();
			
			var burstTween = new GoTween(transform, BurstAnimationDuration, new GoTweenConfig());
			burstTween.setOnBeginHandler(OnBurstBegin);

			// Animates nothing; it exists only so its begin handler fires at its place in the
			// flow.
			var burstShakeStopTween = new GoTween(transform, 0.1f, new GoTweenConfig());
			burstShakeStopTween.setOnBeginHandler(OnBurstShakeComplete);

			var bannerTweenConfig = new GoTweenConfig();
			
			bannerTweenConfig.vector2Prop("anchoredPosition", new Vector2(0f, mercenaryNameBanner.anchoredPosition.y));
			bannerTweenConfig.setEaseType(GoEaseType.CircOut);
			
			var bannerTween = new GoTween(mercenaryNameBanner, MercenaryRevealDuration, bannerTweenConfig);
			bannerTween.setOnBeginHandler(OnMercenaryRevealed);
			
			// A timer-only tween: it starts at 4.5 s and its completion handler fires 0.5 s later,
			// at 5.0 s.
			var completeAnimationTween = new GoTween(transform, MercenaryRevealDuration, new GoTweenConfig());
			completeAnimationTween.setOnCompleteHandler(OnAnimationComplete);
			
			// Offsets are absolute from flow start: 3, 3 + 0.13, and 3 + 1.5 for both final
			// tweens.
			tweenFlow.insert(InitialTweenDelay, burstTween);
			tweenFlow.insert(InitialTweenDelay + ShakeStopDelay, burstShakeStopTween);
			tweenFlow.insert(InitialTweenDelay + BurstAnimationDuration, bannerTween);
			tweenFlow.insert(InitialTweenDelay + BurstAnimationDuration, completeAnimationTween);
		}
		
		private void InitSilhouettedMercenary()
		{
			var cmClass = ConfigManager.ConfigModel.GetClassById(rewardMercenaryData.ClassId);

			if (cmClass != null)
			{
				// The render texture size is the image rect rounded up to whole pixels.
				Rect rect = mercenaryImage.rectTransform.rect;
				renderTextureRenderer = RenderTextureRenderer.CreateMercenaryRenderer(cmClass, mercenaryImage, Mathf.CeilToInt(rect.width), Mathf.CeilToInt(rect.height), 180f, true);
			}
		}

		private void InitInitialEffects()
		{
			// InitInitialEffects relies on the renderer created in InitSilhouettedMercenary, which
			// is why Init calls them in that order.
			renderTextureRenderer.Shake(InitialShakeAmount, 0, Game.Camera.ShakeMode.Auto, ShakeFallOff);
			// AddParticlesToRenderer returns a renderer, which replaces the stored reference.
			renderTextureRenderer = RenderTextureRenderer.AddParticlesToRenderer(initialGlowParticles, renderTextureRenderer);
			
			// Shader.EnableKeyword sets a global keyword, affecting every shader until it is
			// disabled at the shake stop.
			Shader.EnableKeyword(SilhouetteKeyword);
		}

		private void OnBurstBegin(AbstractGoTween tween)
		{
			// The burst tween is destroyed as soon as it begins; later steps are timed by their
			// own offsets in the flow.
			tween?.destroy();
			renderTextureRenderer.StopShake();
			// The fall-off here is -0.5 + 1.4 = 0.9, with a shake twenty times the initial amount.
			renderTextureRenderer.Shake(BurstShakeAmount, 0, Game.Camera.ShakeMode.Auto, ShakeFallOff + 1.4f);
		}
		
		private void OnBurstShakeComplete(AbstractGoTween tween)
		{
			renderTextureRenderer.StopShake();
			renderTextureRenderer = RenderTextureRenderer.AddParticlesToRenderer(explosionParticles, renderTextureRenderer);

			Shader.DisableKeyword(SilhouetteKeyword);
		}
		
		private void OnMercenaryRevealed(AbstractGoTween tween)
		{
			// The background's scrolling tiles switch to the skull sprite at the moment of reveal.
			questionMarksBackground.GetComponent<MenuBGImageScroller>().SwapTileSprites(skullSprite);
			renderTextureRenderer.TriggerGameResultVictoryAnimation();
		}

		private void StartAnimation()
		{
			tweenFlow.play();
		}

		private void OnAnimationComplete(AbstractGoTween tween)
		{
			ShowCloseButton();
		}

		private void ShowCloseButton()
		{
			closeButtonGameObject.SetActive(true);
		}

		public delegate void ClosedEventHandler(MercenaryRevealPanelView source);

		[UsedImplicitly]
		public void CloseButtonClick()
		{
			// Ignores the click while the view is inactive.
			if (!Active) return;
			
			// Closed is raised before teardown, so listeners still see a live view.
			Closed?.Invoke(this);
			
			renderTextureRenderer.SafeDestroy();
			Destroy(gameObject);
		}
	}
}

/*
 * Shows a loading screen whose canvas group fades in after Init and fades out after an animated
 * Hide, changing alpha by 0.1 per frame. FadeIn fires once the panel is fully visible. FadeOut
 * fires just before the view destroys itself at zero alpha. SetContent skips the fade and shows
 * the panel at once, but still raises FadeIn at the end of the frame.
 */
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using System.Collections;
using UnityEngine;
using TMPro;

namespace Pellabex.Outpost.UI.View
{
	/// <summary>
	/// 加载界面
	/// </summary>
	public class LoadingPanelView : BaseUIView
	{
		public delegate void FadeInEventHandler(LoadingPanelView source);

		public delegate void FadeOutEventHandler(LoadingPanelView source);

		/// <summary>
		/// 遮罩层
		/// </summary>
		[SerializeField] private CanvasGroup canvasGroup;

		/// <summary>
		/// 文本
		/// </summary>
		[SerializeField] private TMP_Text text;

		[SerializeField] private GameObject splashBG;
		[SerializeField] private GameObject tipsGameObject;

		private bool fadeIn;
		private bool fadeOut;

		/// <summary>
		/// 渐入渐出速度
		/// </summary>
		private const float FadeSpeed = 0.1f;

		public event FadeInEventHandler FadeIn;

		public event FadeOutEventHandler FadeOut;
		
		/// <summary>
		/// Makes uninitialised instances transparent with the tips hidden, so the fade-in starts
		/// from invisible.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			if (!Initialised)
			{
				canvasGroup.alpha = 0;
				tipsGameObject.SetActive(false);
			}
		}

		public void Init(string id, BaseUIView parent, string content = null, bool showSplash = true, bool showTips = false)
		{
			base.Init(id, parent);
			// Null or empty content falls back to the localised "loading" text.
			text.text = string.IsNullOrEmpty(content)?LocalisationManager.GetLocale("loading"):content;
			splashBG.SetActive(showSplash);
			tipsGameObject.SetActive(showTips);
			fadeIn = true;
		}

		public void SetContent(string content)
		{
			text.text = string.IsNullOrEmpty(content)? LocalisationManager.GetLocale("loading") : content;
			canvasGroup.alpha = 1;
			fadeIn = false;
			fadeOut = false;
			// Raises FadeIn at the end of the frame through the coroutine, so listeners get the
			// same signal a completed fade would send.
			CoroutineManager.Instance.StartExternalCoroutine(LateSetContet());
		}

		public void ShowTips(bool show)
		{
			tipsGameObject.SetActive(show);
		}

		private IEnumerator LateSetContet()
		{
			yield return new WaitForEndOfFrame();
			if (FadeIn != null)
			{
				FadeIn(this);
			}
		}

		/// <summary>
		/// 关闭界面
		/// </summary>
		/// <param name="animated">动画</param>
		/// <param name="recursively">递归</param>
		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);

			// An animated hide stops any fade-in and lets Update fade the panel out. Otherwise the
			// view is destroyed at once.
			if (animated)
			{
				fadeIn = false;
			}
			else
			{
				this.SafeDestroy();
			}

			fadeOut = true;
		}


		/// <summary>
		/// Fades are counted in frames, not seconds: ten steps of 0.1 take ten frames, about 0.17 s
		/// at 60 fps.
		/// </summary>
		private void Update()
		{
			if (!fadeIn && !fadeOut)
			{
				return;
			}

			if (fadeIn)
			{
				if (canvasGroup.alpha < 1)
				{
					canvasGroup.alpha += FadeSpeed;

					if (canvasGroup.alpha >= 1)
					{
						fadeIn = false;

						if (FadeIn != null)
						{
							FadeIn(this);
						}
					}
				}
			}

			if (fadeOut)
			{
				if (canvasGroup.alpha > 0)
				{
					canvasGroup.alpha -= FadeSpeed;

					if (canvasGroup.alpha <= 0)
					{
						fadeOut = false;

						if (FadeOut != null)
						{
							FadeOut(this);
						}

						this.SafeDestroy();
					}
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
	}
}

/*
 * Loops a wipe animation on one image. While enabled, a tween grows the image's width from zero to
 * the container width and animates alphaTarget from 1 to 0. When it completes, it resets and
 * starts again. ToggleWipe is the only public entry point: repeated true calls don't restart a
 * running wipe, and false stops and resets it.
 */
#region

using Pellabex.Parzival.Time;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Pellabex.Outpost.Game.View.UI
{
	public class SupplyTotaliserBarView : MonoBehaviour
	{

		[SerializeField]
		private Image scrollImage;

		
		private GoTween wipeTween;
		private GoTweenConfig wipeTweenConf;

		[SerializeField]
		private GoEaseType easeType;

		[SerializeField]
		private float duration = 0.5f;

		float containerWidth;
		float containerHeight;

		/// <summary>
		/// The tween writes these by name through floatProp, so renaming them breaks the animation.
		/// </summary>
		public float alphaTarget { get; set; } = 1.0f;
		public float widthTarget { get; set; }

		bool initialised = false;
		bool wiping = false;

		int glowOverflowWidth = 60;
		int glowOverflowHeight = 52;

		private void Init()
		{
			// Forces the parent and grandparent layouts to rebuild so the container rect is
			// current before its size is read. This runs once, on the first wipe.
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.gameObject.GetComponent<RectTransform>());
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.parent.gameObject.GetComponent<RectTransform>());

			RectTransform container = (RectTransform)scrollImage.transform.parent;

			// The size is widened by the glow overflow, so a 200 wide container gives a 260 target
			// width.
			containerWidth = container.rect.width + glowOverflowWidth;
			containerHeight = container.rect.height + glowOverflowHeight;

			initialised = true;
		}

		#region Wipe

		private void BeginWipe()
		{
			if(!initialised)
			{
				Init();
			}

			// Each cycle starts from width 0 and alphaTarget 1 before the tween runs.
			ResetValues();

			wipeTweenConf = new GoTweenConfig();

			wipeTweenConf.floatProp("alphaTarget", 0f, false);
			wipeTweenConf.floatProp("widthTarget", containerWidth, false);
			
			wipeTweenConf.easeType = easeType;

			wipeTweenConf.onUpdate(OnTweenUpdate);

			wipeTweenConf.onComplete(OnTweenComplete);

			wipeTween = Go.to(this, duration, wipeTweenConf);

			wiping = true;
		}

		private void ResetValues()
		{
			scrollImage.SetImageTransparency(0.0f);
			scrollImage.rectTransform.sizeDelta = new Vector2(0, containerHeight);
			alphaTarget = 1;
			widthTarget = 0;
		}

		private void OnTweenUpdate(AbstractGoTween obj)
		{
			scrollImage.SetImageTransparency(alphaTarget);
			scrollImage.rectTransform.sizeDelta = new Vector2(widthTarget, containerHeight);
		}

		public void ToggleWipe(bool wipeEnabled)
		{
			if(wipeEnabled)
			{
				if(!wiping)
				{
					BeginWipe();
				}
			}
			else
			{
				StopWipe();
			}
		}

		void OnTweenComplete(AbstractGoTween obj)
		{
			StopWipe();
			// Restarting from the completion callback makes the wipe repeat until
			// ToggleWipe(false) is called.
			BeginWipe();
		}
	
		private void StopWipe()
		{
			wiping = false;

			ClearTweens();
			ResetValues();
		}

		private void ClearTweens()
		{
			if (wipeTween == null)
			{
				return;
			}
			
			wipeTween.destroy();

			wipeTween = null;
		}

		#endregion

		#region Dispose

		private void OnDestroy()
		{
			ClearTweens();
		}
		#endregion
	}
}

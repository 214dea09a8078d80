/*
 * Plays a one-shot survive banner. Init hides the object, localises its text, then builds and
 * plays a flow right away. The flow scales the rect up to 1.2 over 1.5 s and then down to zero
 * over 0.3 s.
 */
#region

using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

#endregion

namespace Pellabex.Outpost.Game.View.UI
{

	public class SurviveNotificationView : BaseUIView
	{
		[SerializeField]
		private TMP_Text surviveText;
		
		private const float ScaleUpSize = 1.2f;
		private const float ScaleUpDuration = 1.5f;
		private const float ScaleDownDuration = 0.3f;
		
		private GoTweenFlow tweenFlow;
		
		public void Init()
		{
			gameObject.SetActive(false);
			LocalisationManager.ApplyLocaleId(surviveText, "ftue_survive_title");
			InitTweenIn();
		}

		private void InitTweenIn()
		{
			tweenFlow = new GoTweenFlow (new GoTweenCollectionConfig());	
			
			GoTweenConfig tweenConfigScale0 = new GoTweenConfig();
			tweenConfigScale0.vector3Prop("localScale", new Vector3(ScaleUpSize, ScaleUpSize, 1), false);
			tweenConfigScale0.easeType = GoEaseType.CircIn;
			GoTween tweenScaleUp = new GoTween (rectTransform, ScaleUpDuration, tweenConfigScale0);
			tweenScaleUp.autoRemoveOnComplete = true;
			
			GoTweenConfig tweenConfigScale1 = new GoTweenConfig();
			tweenConfigScale1.vector3Prop("localScale", Vector3.zero, false);
			tweenConfigScale1.easeType = GoEaseType.CircIn;
			GoTween tweenScaleDown = new GoTween (rectTransform, ScaleDownDuration, tweenConfigScale1);
			tweenScaleDown.autoRemoveOnComplete = true;
			
			tweenFlow.insert (0, tweenScaleUp);
			// The scale-down starts when the scale-up ends, so the whole flow lasts 1.8 s and
			// leaves the banner at zero scale.
			tweenFlow.insert (ScaleUpDuration, tweenScaleDown);
			
			// The object is reactivated just before playing, after Init deactivated it.
			gameObject.SetActive (true);
			tweenFlow.play ();
		}
	}
}

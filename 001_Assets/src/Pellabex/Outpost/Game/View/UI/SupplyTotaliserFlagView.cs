/*
 * Animates two flag images from a small, rotated, offset start pose back to the resting pose
 * captured by Init, using an elastic tween per flag inside a shared flow. Init must run first,
 * because it records the resting scale and position and builds the two tween configs that target
 * them. Each reveal creates a new flow and snaps both flags to the start pose. It then adds the
 * left tween at time 0 and the right one 0.1 seconds later. ResetFlags destroys the flow and puts
 * scale and position back to rest.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Pellabex.Outpost.Game.View.UI
{
	public class SupplyTotaliserFlagView : MonoBehaviour
	{
		[SerializeField] 
		private Image flagLeft;
		[SerializeField]
		private Image flagRight;

		[SerializeField] 
		private float startPositionXl = 20f;

		[SerializeField] 
		private float startPositionXr = -20f;

		[SerializeField] 
		private float startPositionY = -10f;

		private GoEaseType easeType = GoEaseType.ElasticOut;
		private float duration = 3f;

		private float randomDelayFactor = 0.1f;

		private const float flagSeparationDelay = 0.1f;

		private const float StartRotationL = 160;
		private const float StartRotationR = -160;

		private const float StartScaleFactor = 0.2f;

		private GoTweenConfig flagAnimationTweenConfigL;
		private GoTweenConfig flagAnimationTweenConfigR;
		private GoTweenFlow flagPositionTweenFlow;

		private Vector3 initialScaleL;
		private Vector3 initialScaleR;

		private Vector3 initialPositionL;
		private Vector3 initialPositionR;

		#region Init
		
		public void Init()
		{
			// Whatever scale and position the flags have at this call become their rest pose.
			initialScaleL = flagLeft.rectTransform.localScale;
			initialScaleR = flagRight.rectTransform.localScale;

			initialPositionL = flagLeft.transform.localPosition;
			initialPositionR = flagRight.transform.localPosition;

			InitL();
			InitR();
		}

		private void InitL()
		{
			flagAnimationTweenConfigL = new GoTweenConfig();
			flagAnimationTweenConfigL.scale(initialScaleL);
			flagAnimationTweenConfigL.localPosition(initialPositionL);
			// Rotation ends at zero, undoing the 160 degree start rotation.
			flagAnimationTweenConfigL.localRotation(Quaternion.Euler(Vector3.zero));
			flagAnimationTweenConfigL.easeType = easeType;

			flagAnimationTweenConfigL.onComplete(OnLeftComplete);
		}

		private void InitR()
		{
			flagAnimationTweenConfigR = new GoTweenConfig();
			flagAnimationTweenConfigR.scale(initialScaleR);
			flagAnimationTweenConfigR.localPosition(initialPositionR);
			flagAnimationTweenConfigR.localRotation(Quaternion.Euler(Vector3.zero));
			flagAnimationTweenConfigR.easeType = easeType;

			flagAnimationTweenConfigR.onComplete(OnRightComplete);
		}

		#endregion

		#region Reveal Flags

		public void RevealFlags()
		{
			InitFlow();
			RevealFlagL();
			RevealFlagR();
		}

		public void RevealFlag(bool left)
		{
			// Both flags are snapped to the start pose even when only one is revealed.
			InitFlow();

			if (left)
			{
				RevealFlagL();
			}
			else
			{
				RevealFlagR();
			}
		}

		private void InitFlow()
		{
			flagPositionTweenFlow = new GoTweenFlow();
			SetInitialFlagPositions();
		}

		#region Set Start Positions

		private void SetInitialFlagPositions()
		{
			SetInitialFlagLeftPosition();
			SetInitialFlagRightPosition();
		}

		private void SetInitialFlagLeftPosition()
		{

			flagLeft.rectTransform.localScale = initialScaleL * StartScaleFactor;
			// X is offset from the rest x, but y is set to startPositionY outright. A rest x of 50
			// gives a left start of (70, -10) at a fifth of the rest scale.
			flagLeft.rectTransform.localPosition = new Vector3(initialPositionL.x + startPositionXl, startPositionY, 0);
			flagLeft.rectTransform.localRotation = Quaternion.Euler (new Vector3 (0, 0, StartRotationL));
		}

		private void SetInitialFlagRightPosition()
		{
		

			flagRight.rectTransform.localScale = initialScaleR * StartScaleFactor;
			flagRight.rectTransform.localPosition = new Vector3(initialPositionR.x + startPositionXr, startPositionY, 0);
			flagRight.rectTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, StartRotationR));
		}

		#endregion

		#region Add Flag Tweens to Flow

		private void RevealFlagL()
		{				
			flagPositionTweenFlow.insert(0, Go.to(flagLeft.transform, GetRandomDuration(duration), flagAnimationTweenConfigL));
			flagPositionTweenFlow.play();
		}

		private void RevealFlagR()
		{		
			// The right tween starts 0.1 s in, and its base duration is shortened by the same
			// amount, from 3 to 2.9. This places both end times near the 3 s mark.
			flagPositionTweenFlow.insert(flagSeparationDelay, Go.to(flagRight.transform, GetRandomDuration(duration - flagSeparationDelay), flagAnimationTweenConfigR));
			flagPositionTweenFlow.play();
		}
		#endregion

		private float GetRandomDuration(float time)
		{
			// Picks a duration between 90% and 100% of time; for 3 s, that is 2.7 plus up to 0.3.
			return (time * (1f - randomDelayFactor)) + Random.value * (time * randomDelayFactor);
		}
		#endregion

		#region Reset Flags

		private void OnLeftComplete(AbstractGoTween obj)
		{
			ResetFlagL();
		}

		private void OnRightComplete(AbstractGoTween obj)
		{
			ResetFlagR();
		}

		#region Set Flag to End Positions

		/// <summary>
		/// Called on tween completion and on reset. Rotation is not touched here.
		/// </summary>
		private void ResetFlagL()
		{
			flagLeft.rectTransform.localScale = initialScaleL;
			flagLeft.transform.localPosition = initialPositionL;
		}

		private void ResetFlagR()
		{
			flagRight.rectTransform.localScale = initialScaleR;
			flagRight.transform.localPosition = initialPositionR;
		}
		#endregion

		private void ResetTweenFlow()
		{		
			if (flagPositionTweenFlow == null)
			{
				return;
			}

			flagPositionTweenFlow.destroy();
			flagPositionTweenFlow = null;

		}

		public void ResetFlags()
		{			
			ResetTweenFlow();
			ResetFlagL();
			ResetFlagR();
		}
		#endregion

		#region Dispose

		private void OnDestroy()
		{
			ResetFlags();
		}

		#endregion
	}
}

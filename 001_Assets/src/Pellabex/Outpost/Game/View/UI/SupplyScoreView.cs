/*
 * Shows a two-sided supply score in which each side has a slider, a number, a flag group and a
 * wiping bar. SetLeftScore and SetRightScore store the score, then recompute flags and bars from
 * both stored scores, so the later call decides who is ahead. Flag reveals play only when a side's
 * leading or winning state changes, which keeps repeated score updates from replaying the
 * animation. Init needs the flag views initialised before the first score is set.
 */
using Pellabex.Parzival.UI.View;
using UnityEngine;
using TMPro;

namespace Pellabex.Outpost.Game.View.UI
{
	public class SupplyScoreView : BaseUIView {

		[SerializeField]
		private GumSlider totalSliderLeft;
		[SerializeField]
		private GumSlider totalSliderRight;
		[SerializeField]
		private TextMeshProUGUI scoreLeftText;
		[SerializeField]
		private TextMeshProUGUI scoreRightText;
		[SerializeField]
		private SupplyTotaliserFlagView flagLeft;
		[SerializeField]
		private SupplyTotaliserFlagView flagRight;
		[SerializeField]
		private SupplyTotaliserBarView	barLeft;
		[SerializeField]
		private SupplyTotaliserBarView barRight;

		/// <summary>
		/// This is the lower bound of the slider fill, so even a zero fill shows a sliver.
		/// </summary>
		private float MinFillValue = 0.2f;

		uint leftScore;
		uint rightScore;

		bool leftLeading;
		bool leftWinning;
		bool rightLeading;
		bool rightWinning;
		/// <summary>
		/// A leader at or above this score reveals both flags instead of one.
		/// </summary>
		int winTotal = 8;

		#region Init 

		protected override void LateAwake()
		{
			base.LateAwake();
			Init(this.gameObject.name);
		}

		public override void Init(string id, BaseUIView parent = null)
		{
			base.Init(id, parent);

			// The flags capture their resting pose here, and that must happen before any reveal.
			flagLeft.Init();
			flagRight.Init();

			SetLeftScore(0, 0);
			SetRightScore(0, 0);
		}

		#endregion

		#region Show/Hide


		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated, recursively);
			EnableCanvas();
		}

		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);
			DisableCanvas();
		}

		#endregion

		#region Set Score

		public void SetLeftScore(uint score, float fill)
		{
			leftScore = score;
			fill = Mathf.Clamp01(fill);
			// Maps fill 0..1 onto 0.2..1. A fill of 0.5 gives 0.2 + 0.5 * 0.8 = 0.6, and
			// out-of-range fill is clamped first.
			totalSliderLeft.SetFill(MinFillValue + fill * (1.0f - MinFillValue), false, false);
			scoreLeftText.text = score.ToString ();
			RefreshFlags();
			RefreshBars();
		}

		public void SetRightScore(uint score, float fill)
		{
			rightScore = score;
			fill = Mathf.Clamp01(fill);
			totalSliderRight.SetFill(MinFillValue + fill * (1.0f - MinFillValue), false, false);
			scoreRightText.text = score.ToString ();
			RefreshFlags();
			RefreshBars();
		}
		#endregion

		#region Flags

		private void RefreshFlags()
		{
			SetLeftFlagGroup();
			SetRightFlagGroup();
		}

		void SetLeftFlagGroup()
		{
			// When left is ahead with less than 8, one flag is revealed once per lead; at 8 or
			// more, both flags are revealed once. Going from 7 to 8 while ahead switches from
			// leading to winning and plays the full reveal.
			if (leftScore > rightScore)
			{
				flagLeft.gameObject.SetActive(true);

				if (leftScore < winTotal && !leftLeading)
				{
					flagLeft.RevealFlag(true);
					leftLeading = true;
					leftWinning = false;
				}
				else if (leftScore >= winTotal && !leftWinning)
				{
					flagLeft.RevealFlags();
					leftWinning = true;
					leftLeading = false;
				}
			}
			else
			{
				// A tie or being behind hides the group and clears both states, so the next lead
				// replays its reveal.
				flagLeft.gameObject.SetActive(false);
				leftWinning = false;
				leftLeading = false;
			}
		}

		void SetRightFlagGroup()
		{
			if (rightScore > leftScore)
			{
				flagRight.gameObject.SetActive(true);

				if (rightScore < winTotal && !rightLeading)
				{
					flagRight.RevealFlag(false);
					rightLeading = true;
					rightWinning = false;
				}
				else if (rightScore >= winTotal && !rightWinning)
				{
					flagRight.RevealFlags();
					rightWinning = true;
					rightLeading = false;
				}
			}
			else
			{
				flagRight.gameObject.SetActive(false);
				rightWinning = false;
				rightLeading = false;
			}
		}

		#endregion

		#region Bars
		void RefreshBars()
		{
			// Only the leader's bar wipes, and on a tie both bars stop.
			barLeft.ToggleWipe(leftScore > rightScore);
			barRight.ToggleWipe (leftScore < rightScore);
		}
		#endregion
		public void StopFlagAnimations()
		{
			flagLeft.ResetFlags();
			flagRight.ResetFlags();
		}

		#region Dispose
		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Destroying the view also destroys any running flag tween flow and snaps the flags to
			// rest.
			StopFlagAnimations();
		}
		#endregion
	}
}

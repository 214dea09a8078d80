/*
 * Marker that shows a user name, a seconds countdown and an endlessly spinning target image. Init
 * stores the total seconds and hooks a one-second timer. Each tick advances timeCounter, and the
 * text shows time minus timeCounter. When the counter reaches time, the handler unhooks itself and
 * deactivates the object. OnDestroy stops the spin and unhooks as well.
 */
using System;
using Pellabex.Parzival.Time;
using TMPro;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class DeathBetMarkerView : BaseUIView
	{
		#pragma warning disable 0649
		[SerializeField]
		private TMP_Text timeText;

		[SerializeField]
		private TMP_Text userNameText;

		[SerializeField]
		private Image targetImage;
		#pragma warning restore 0649

		private uint time;

		private uint timeCounter;

		private GoTween rotationTween;

		public DeathBetMarkerView()
		{
		}

		public void Init(string id, BaseUIView parent, string userName, uint time)
		{
			base.Init(id, parent);

			this.time = time;
			this.userNameText.text = userName;

			// Removing any earlier registration of this handler first lets a reused view run Init
			// again without a duplicate callback.
			TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", this.OnTimeManagerOneSecondTimerTick);
			TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer", this.OnTimeManagerOneSecondTimerTick);

			this.timeCounter = 0;

			this.Refresh();

			this.StartRotationTween();
		}

		protected override void InitReset()
		{
			base.InitReset();

			this.userNameText.text = String.Empty;
			this.time = 0;
			this.timeCounter = 0;
		}

		private void StartRotationTween()
		{
			this.ClearTween();
			GoTweenConfig config = new GoTweenConfig();
			config.rotation(new Vector3(0.0f, 0.0f, 360.0f), false);
			// Each iteration is one full 360-degree turn per second, and -1 iterations repeats it
			// indefinitely.
			config.setIterations(-1);
			this.rotationTween = Go.to(this.targetImage.transform, 1.0f, config);
		}

		private void OnTimeManagerOneSecondTimerTick(string timerId, float intervalSeconds)
		{
			++this.timeCounter;

			// The clamp keeps the unsigned subtraction in Refresh from wrapping. With time 0, the
			// first tick clamps the counter to 0, shows "0", then unhooks and hides.
			if (this.timeCounter > this.time)
			{
				this.timeCounter = this.time;
			}

			this.Refresh();

			if (this.timeCounter == this.time)
			{
				TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", this.OnTimeManagerOneSecondTimerTick);

				this.gameObject.SetActive(false);
			}
		}

		private void Refresh()
		{
			this.timeText.text = (this.time - this.timeCounter).ToString();
		}

		private void ClearTween()
		{
			if (this.rotationTween == null)
			{
				return;
			}

			this.rotationTween.destroy();
			this.rotationTween = null;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			this.ClearTween();

			TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", this.OnTimeManagerOneSecondTimerTick);
		}
	}
}

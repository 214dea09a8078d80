/*
 * Heads-up display for survival matches. It shows frag and remaining-player counts, and a shrink
 * countdown that ticks once a second through TimeManager. It also turns a compass arrow toward the
 * shrink area every frame. Up to one drop alert compass and one team mate compass can exist at a
 * time, and both are created on the middleground canvas. The shrink area position stored by
 * StartShrinkCountdown is what Update later aims the arrow at. Showing a compass of a kind
 * destroys or reuses the previous instance of that kind.
 */
#region

using System;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using TMPro;
using UnityEngine;

#endregion

namespace Pellabex.Outpost.Game.View.UI
{
	/// <summary>
	/// Survival game only
	/// </summary>
	public class SurvivalScoreView : BaseUIView
	{
		[SerializeField] 
		private TextMeshProUGUI fragText;

		[SerializeField]
		private TextMeshProUGUI survivalText;

		[SerializeField]
		private TextMeshProUGUI survivalTextFlavour;

		[SerializeField] 
		private GameObject shrinkCountdownGameObject;

		[SerializeField] 
		private TextMeshProUGUI shrinkCountdownTimeText;

		[SerializeField]
		private Transform shrinkCompassTransform;

		[SerializeField]
		private GameObject compassPrefabGameObject;

		[SerializeField]
		private GameObject shrinkCompassPrefabGameObject;

		private string shrinkCountdownTimerId;
		private uint shrinkCountdownDuration;
		private Vector2 shrinkAreaPosition;

		#region Compasses
		
		private ShrinkCompassView shrinkWarningCompassView;
		private CompassView dropAlertCompassView;
		private CompassView teamMateCompassView;

		#endregion

		#region Init
		protected override void LateAwake()
		{
			base.LateAwake();
			Init(this.gameObject.name);

			this.shrinkCountdownGameObject.SetActive(false);
			// The hash code ties the timer id to this instance, keeping it apart from timers of
			// other views.
			this.shrinkCountdownTimerId = "timer:shrink:" + this.GetHashCode();
		}

		public override void Init(string id, BaseUIView parent = null)
		{
			base.Init(id, parent);

			SetScore(0, 0);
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

		public void SetScore(uint frags, uint survival)
		{
			fragText.text = frags.ToString();
			survivalText.text = survival.ToString();
			// The flavour line is re-localised on every score update.
			LocalisationManager.ApplyLocaleId(survivalTextFlavour, "players_remaining_flavour");
		}

		public void StartShrinkCountdown(uint countdownTime, Vector2 shrinkAreaPosition)
		{
			this.shrinkCountdownDuration = countdownTime;
			this.shrinkAreaPosition = shrinkAreaPosition;
			this.shrinkCountdownGameObject.SetActive(true);

			this.UpdateShrinkCountdownTimeText();

			// Unregistering and stopping first lets a running countdown be restarted without
			// registering the callback twice.
			TimeManager.UnregisterTimerCallback(this.shrinkCountdownTimerId, this.TimeManagerOnShrinkCountdownTimer);
			TimeManager.StopTimer(this.shrinkCountdownTimerId);
			TimeManager.StartTimer(this.shrinkCountdownTimerId, 1f);
			TimeManager.RegisterTimerCallback(this.shrinkCountdownTimerId, this.TimeManagerOnShrinkCountdownTimer);
		}

		private void TimeManagerOnShrinkCountdownTimer(string timerId, float intervalSeconds)
		{
			// This runs once per one-second tick. A countdown of 3 shows 3, then 2, then 1, and
			// the third tick hides the countdown and stops the timer.
			this.shrinkCountdownDuration --;
			if (this.shrinkCountdownDuration == 0)
			{
				this.shrinkCountdownGameObject.SetActive(false);
				TimeManager.UnregisterTimerCallback(this.shrinkCountdownTimerId, this.TimeManagerOnShrinkCountdownTimer);
				TimeManager.StopTimer(this.shrinkCountdownTimerId);
			}
			else
			{
				this.UpdateShrinkCountdownTimeText();	
			}
			
		}

		private void UpdateShrinkCountdownTimeText()
		{
			this.shrinkCountdownTimeText.text = DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds((double)this.shrinkCountdownDuration));
		}

		#region Shrink Count Down Compass
		
		public void InitShrinkCompass()
		{
			if (shrinkWarningCompassView == null)
			{
				// The compass is created inactive and without Init, so ShowShrinkCompass later
				// takes its Change branch for this instance.
				shrinkWarningCompassView = UnityObjectUtils.InstantiateGameObjectWithComponent<ShrinkCompassView>(shrinkCompassPrefabGameObject, "ShrinkCompassView", UIManager.GetCanvas(UILayer.Middlegroud).transform);
				shrinkWarningCompassView.gameObject.SetActive(false);
			}
		}

		public void ShowShrinkCompass(Vector3 position, float radius)
		{

			if (shrinkWarningCompassView == null)
			{

				shrinkWarningCompassView = UnityObjectUtils.InstantiateGameObjectWithComponent<ShrinkCompassView>(shrinkCompassPrefabGameObject, "ShrinkCompassView", UIManager.GetCanvas(UILayer.Middlegroud).transform);
				// Only a newly created compass gets Init here. The compass works in x/z, so the
				// world position's y is dropped.
				shrinkWarningCompassView.Init(shrinkWarningCompassView.gameObject.name, null, 100000, new Vector2(position.x, position.z), radius);
				shrinkWarningCompassView.gameObject.SetActive(true);
			}
			else
			{
				// An existing compass is retargeted and shown rather than recreated.
				shrinkWarningCompassView.Change(new Vector2(position.x, position.z), radius);
				shrinkWarningCompassView.gameObject.SetActive(true);
			}

		}

		#endregion

		#region Drop Alert Compass

		public void ShowDropAlertCompass(float duration, Vector2 dropAreaPosition, int dropAlertId)
		{
			// Only one drop alert compass exists, so a new alert replaces the old one.
			HideDropAlertCompass();

			dropAlertCompassView = UnityObjectUtils.InstantiateGameObjectWithComponent<CompassView>(compassPrefabGameObject, "CompassView", UIManager.GetCanvas(UILayer.Middlegroud).transform);
			dropAlertCompassView.Init(dropAlertCompassView.gameObject.name, null, CompassType.DropArea, duration, dropAreaPosition, dropAlertId);
		}

		public void HideDropAlertCompass()
		{
			if (dropAlertCompassView != null)
			{
				dropAlertCompassView.SafeDestroy ();
				dropAlertCompassView = null;
			}
		}

		public void HideDropAlertCompass(int dropAlertId)
		{
			// Hides only if the shown compass belongs to this alert id, so a late hide for an
			// older alert leaves a newer one in place.
			if (dropAlertCompassView != null &&  dropAlertCompassView.DropAlertId == dropAlertId)
			{
				dropAlertCompassView.SafeDestroy();
				dropAlertCompassView = null;
			}
		}
		#endregion

		#region Team Mate Compass

		public void ShowTeamMateCompass(MercenaryView mercenaryView)
		{
			HideTeamMateCompass();

			teamMateCompassView = UnityObjectUtils.InstantiateGameObjectWithComponent<CompassView>(compassPrefabGameObject, "CompassView", UIManager.GetCanvas(UILayer.Middlegroud).transform);
			// The team mate compass follows the mercenary's transform, and -1 is passed for both
			// the duration and the alert id.
			teamMateCompassView.Init(teamMateCompassView.gameObject.name, null, CompassType.TeamMate, -1f, mercenaryView.transform, -1);
		}

		public void HideTeamMateCompass()
		{
			if (teamMateCompassView != null)
			{
				teamMateCompassView.SafeDestroy();
				teamMateCompassView = null;
			}
		}
		#endregion
		
		#region Updates
		private void Update()
		{
			// The arrow turns only while its own object is active. The shrink area's y component
			// holds world z.
			if (this.shrinkCompassTransform.gameObject.activeSelf)
			{
				Vector3 position = Game.Camera.GameCamera.Instance.TargetPosition;
				
				float deltaX = position.x - this.shrinkAreaPosition.x;
				float deltaZ = position.z - this.shrinkAreaPosition.y;
				// This is the angle from the shrink area to the camera target in the x/z plane.
				// With the camera at x 10, z 0 and the area at the origin, it is 0 plus 90, and
				// the arrow's z rotation becomes 136.
				float angle = Mathf.Atan2(deltaZ, deltaX) * Mathf.Rad2Deg + 90f;
				this.shrinkCompassTransform.eulerAngles = new Vector3(0f, 0f, 46f + angle);
			}
		}
		#endregion

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Stops the countdown so the timer cannot call back into a destroyed view.
			TimeManager.UnregisterTimerCallback(this.shrinkCountdownTimerId, this.TimeManagerOnShrinkCountdownTimer);
			TimeManager.StopTimer(this.shrinkCountdownTimerId);
		}
	}
}

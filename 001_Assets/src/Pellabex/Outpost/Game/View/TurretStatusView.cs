/*
 * Health bar and number shown as a UI element that follows a TurretView on screen. Init picks the
 * team or enemy bar sprite, links the turret and activates the object. LateUpdate then moves it
 * each frame to the turret's anchored position plus a vertical offset, and the update methods
 * write the fill and the rounded value.
 */
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View
{
	public class TurretStatusView : BaseUIView
	{
		private const float YOffset = 55f;

		[SerializeField]
		private Image healthBarFillImage = default;

		[SerializeField]
		private GumSlider healthBarFillSlider = default;

		[SerializeField]
		private TextMeshProUGUI healthText = default;

		[SerializeField]
		private Sprite teamHPBarSprite = default;

		[SerializeField]
		private Sprite enemyHPBarSprite = default;

		private Vector2 offsetVector;
		private TurretView turretView;

		protected override void Awake()
		{
			base.Awake();

			offsetVector = new Vector2(0, YOffset / UIManager.AspectRatioFactor);

			// disable by default so that update fill works in reset
			gameObject.SetActive(false);
		}

		public void Init(string id, BaseUIView parent, TurretView turretView, bool showAsSecondaryTeam)
		{
			base.Init(id, parent);
			
			this.turretView = turretView;
			healthBarFillImage.sprite = showAsSecondaryTeam ? enemyHPBarSprite : teamHPBarSprite;

			UpdatePosition();

			gameObject.SetActive(true);
		}

		protected override void InitReset()
		{
			base.InitReset();
			turretView = null;
			rectTransform.localScale = Vector3.one;
		}

		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated, recursively);

			gameObject.SetActive(true);
		}

		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);

			gameObject.SetActive(false);
		}

		public override void Reset()
		{
			healthBarFillSlider.ClearTween();
		}

		public void UpdateHealthBarFill(float fill)
		{
			healthBarFillSlider.SetFill(fill, false, false);
		}

		public void UpdateMercenaryHealthText(float energy)
		{
			// Mathf.RoundToInt rounds halves to even, so 12.5 shows 12 and 13.5 shows 14.
			healthText.text = Mathf.RoundToInt(energy).ToString();
		}

		private void LateUpdate()
		{
			// LateUpdate runs after all Update calls, so the turret has already moved this frame.
			UpdatePosition();
		}

		public void UpdatePosition()
		{
			// Equals(null) also catches a turret whose Unity object has been destroyed.
			if (turretView == null || turretView.gameObject.Equals(null))
			{
				return;
			}

			rectTransform.anchoredPosition = turretView.AnchoredPosition + offsetVector;
		}
	}
}

/*
 * Tutorial popup that follows an entity on screen. Init attaches the entity and sets the localised
 * text. LateUpdate then copies the entity's anchored position plus a fixed upward offset each
 * frame.
 */
#region

using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

#endregion

namespace Pellabex.Outpost.Game.View.UI
{
	public class TutorialPopupBoxView : BaseUIView
	{
		private const float YOffset = 65f;
		
		[SerializeField] 
		private TextMeshProUGUI contentLabel;

		private Vector2 offsetVector;
		private EntityView entityView;

		#region Init
		
		protected override void Awake()
		{
			base.Awake();
			
			// The offset shrinks with the aspect factor, so 65 with a factor of 1.3 gives 50.
			this.offsetVector = new Vector2(0f, YOffset / UIManager.AspectRatioFactor);
			this.gameObject.SetActive(false);
		}

		public void Init(string id, BaseUIView parent, EntityView entityView, string tutorialPopupLocalId)
		{
			base.Init(id, parent);
			
			// This runs before entityView is assigned, so it uses any previous entity or returns
			// early. LateUpdate places the popup from the next frame on.
			this.UpdatePosition();
			this.entityView = entityView;
			contentLabel.ApplyLocale(tutorialPopupLocalId);

			this.gameObject.SetActive(true);
		}

		protected override void InitReset()
		{
			base.InitReset();
			// Scale returns to one when the view is reset.
			this.rectTransform.localScale = Vector3.one;
		}
		#endregion

		#region Show/Hide

		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated, recursively);
			this.gameObject.SetActive(true);
		}

		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);
			this.gameObject.SetActive(false);
		}

		#endregion

		#region Lifetime

		private void LateUpdate()
		{
			this.UpdatePosition();
		}

		public void UpdatePosition()
		{

			// The Equals(null) check uses Unity's null comparison, which also catches an entity
			// whose object was destroyed.
			if (entityView == null || entityView.gameObject.Equals(null))
			{
				return;
			}
			
			Vector2 position = this.entityView.AnchoredPosition + this.offsetVector;

			// Skips the write when the position has barely changed.
			if (Mathf.Approximately(position.x, this.rectTransform.anchoredPosition.x) && 
			    Mathf.Approximately(position.y, this.rectTransform.anchoredPosition.y))
			{
				return;
			}
			
			this.rectTransform.anchoredPosition = position;
		}
		#endregion
	}
}

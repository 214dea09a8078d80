/*
 * Drives a storm overlay made of three parts that are switched on separately: an outer masked
 * area, an inner area faded through a CanvasGroup, and a direction line. Each ShowOuter, ShowInner
 * or ShowDirection call sets a flag that Hide leaves untouched. A later Show therefore re-enables
 * exactly the parts that were on before. The Update methods only resize and move RectTransforms.
 * The one exception is UpdateDirection, which also turns the line's canvases on or off depending
 * on whether the target lies outside the storm radius.
 */
#region

using Pellabex.Parzival.UI.View;
using UnityEngine;
#endregion

namespace Pellabex.Outpost.Game.View.UI
{
	public class StormView : BaseUIView
	{
		[SerializeField] 
		private RectTransform maskRectTransform;
		[SerializeField]
		private RectTransform maskedRectTransform;
		[SerializeField]
		private RectTransform innerStormRectTransform;

		[SerializeField] 
		private RectTransform directionRectTransform;

		[SerializeField] 
		private RectTransform directionInnerRectTransform;
		
		/// <summary>
		/// Each flag is set by its matching Show method and never cleared in this class. Show reads
		/// them to restore those parts after a Hide.
		/// </summary>
		private bool showOuter;
		private bool showInner;
		private bool showDirection;

		#region Init
		protected override void Awake()
		{
			base.Awake();
			Init(this.gameObject.name);
		}


		public override void Init(string id, BaseUIView parent = null)
		{
			base.Init(id, parent);
			// Init ends hidden, so no part appears until a Show method is called.
			Hide();
		}

		#endregion

		#region Show
		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated, recursively);
			
			if (showOuter)
			{
				ShowOuter();
			}

			if (showInner)
			{
				ShowInner();
			}

			if (showDirection)
			{
				ShowDirection();
			}
		}
		#endregion

		#region Hide

		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);

			// hide all
			maskRectTransform.GetComponent<Canvas>().enabled = false;
			maskedRectTransform.GetComponent<Canvas>().enabled = false;
			innerStormRectTransform.GetComponent<CanvasGroup>().alpha = 0;
			directionRectTransform.GetComponent<Canvas>().enabled = false;
			directionInnerRectTransform.GetComponent<Canvas>().enabled = false;
		}
		#endregion

		#region Outer
		public void ShowOuter()
		{
			showOuter = true;
			maskRectTransform.GetComponent<Canvas>().enabled = true;
			maskedRectTransform.GetComponent<Canvas>().enabled = true;
		}
		#endregion

		#region Inner
		public void ShowInner()
		{
			showInner = true;
			innerStormRectTransform.GetComponent<CanvasGroup>().alpha = 1;
		}
		#endregion

		#region Direction
		public void ShowDirection()
		{
			showDirection = true;
			directionRectTransform.GetComponent<Canvas>().enabled = true;
			directionInnerRectTransform.GetComponent<Canvas>().enabled = true;
		}
		#endregion

		#region Updates

		public void UpdateRadius(float radiusX, float radiusY)
		{
			// The size is a diameter: radii of 50 and 30 give a 100 by 60 mask.
			maskRectTransform.sizeDelta = new Vector2(radiusX * 2.0f, radiusY * 2.0f);
		}

		public void UpdateInnerRadius(float radiusX, float radiusY)
		{
			// Both axes use radiusX, and the y scale then stretches the square into an ellipse.
			// Radii 50 and 25 give a 100 by 100 rect scaled to 0.5 in y, which shows as 100 by 50.
			innerStormRectTransform.sizeDelta = new Vector2(radiusX * 2.0f, radiusX * 2.0f);
			innerStormRectTransform.localScale = new Vector3(1f, radiusY / radiusX, 1f);
		}

		public void UpdatePosition(Vector2 position)
		{
			maskRectTransform.anchoredPosition = position;
			// The masked rect always sits at the negation of the mask's position; a mask at (30,
			// -10) puts it at (-30, 10).
			maskedRectTransform.anchoredPosition = maskRectTransform.anchoredPosition * -1;
		}

		public void UpdateInnerPosition(Vector2 position)
		{
			innerStormRectTransform.anchoredPosition = position;
		}

		public void UpdateDirection(Vector2 position, Vector2 targetPosition, float stormRadius)
		{
			// Nothing moves or changes visibility while the direction part is off.
			if (!showDirection)
			{
				return;
			}
			Vector2 toTarget = targetPosition - position;
			float lineLength = toTarget.magnitude;
			// This is the length left outside the storm. Position (0,0), target (30,40) and radius
			// 20 give 50 - 20 = 30. A result of zero or less means the target is inside the storm,
			// and the line is hidden below.
			lineLength -= stormRadius;
			if (lineLength > 0f)
			{
				float angle = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg;
				// For the example, the angle is about 53.13 degrees and the length becomes 31. The
				// inner rect is then 31 wide and placed 15.5 along the rotated x axis.
				lineLength += 1f;
				directionRectTransform.anchoredPosition = position;
				directionRectTransform.eulerAngles = new Vector3(0f, 0f, angle);
				directionInnerRectTransform.sizeDelta = new Vector2(lineLength, directionInnerRectTransform.sizeDelta.y);
				directionInnerRectTransform.anchoredPosition = new Vector2(lineLength / 2f, 0f);
				directionRectTransform.GetComponent<Canvas>().enabled = true;
				directionInnerRectTransform.GetComponent<Canvas>().enabled = true;
				return;
			}
			directionRectTransform.GetComponent<Canvas>().enabled = false;
			directionInnerRectTransform.GetComponent<Canvas>().enabled = false;
		}
		#endregion	
	}
}

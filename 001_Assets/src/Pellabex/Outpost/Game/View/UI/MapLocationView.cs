/*
 * Shows a localised place name next to the deploy marker on the minimap.
 * UpdateLocationViewPosition anchors the text container on the marker's right, or flips it to the
 * left with right-aligned text when the marker is within PositionBufferZone world units of the
 * map's right edge.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Math;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
	public class MapLocationView : BaseUIView
	{
		[SerializeField]
		private RectTransform mapLocationContainer;

		[SerializeField]
		private TMP_Text locationText;

		private readonly Vector2 leftSettingsAnchorMin = new Vector2(0f, 0.5f);
		private readonly Vector2 leftSettingsAnchorMax = new Vector2(0f, 0.5f);
		private readonly Vector2 rightSettingsAnchorMin = new Vector2(1f, 0.5f);
		private readonly Vector2 rightSettingsAnchorMax = new Vector2(1f, 0.5f);
		/// <summary>
		/// Measured in world units against mapWidth, not in pixels.
		/// </summary>
		private const float PositionBufferZone = 100f;
		
		public void Init(string id, BaseUIView parent, string localeId)
		{
			Init(id, parent);
			SetLocationText(localeId);
		}

		public void SetLocationText(string localeId)
		{
			LocalisationManager.ApplyLocaleId(locationText, localeId);
		}

		public void UpdateLocationViewPosition(Point position, float mapWidth)
		{
			// With mapWidth 270, X = 200 gives 300 > 270, so the label flips to the left.
			bool isAtHighXPosition = position.X + PositionBufferZone > mapWidth;
			Vector2 anchoredPosition = mapLocationContainer.anchoredPosition;
			if (isAtHighXPosition)
			{
				mapLocationContainer.anchorMin = leftSettingsAnchorMin;
				mapLocationContainer.anchorMax = leftSettingsAnchorMax;
				// Forces a layout pass so that rect.width is current before the container is
				// shifted left by its full width.
				Canvas.ForceUpdateCanvases();
				mapLocationContainer.anchoredPosition = new Vector2(-mapLocationContainer.rect.width , anchoredPosition.y);
				locationText.alignment = TextAlignmentOptions.Right;
			}
			else
			{
				mapLocationContainer.anchorMin = rightSettingsAnchorMin;
				mapLocationContainer.anchorMax = rightSettingsAnchorMax;
				mapLocationContainer.anchoredPosition = new Vector2(0, anchoredPosition.y);
				locationText.alignment = TextAlignmentOptions.Left;
			}
		}
	}
}

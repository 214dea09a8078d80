/*
 * Shows a "found/total" mercenary count during matchmaking. The view initialises itself in
 * LateAwake to "0/0", and it turns its canvas on or off together with Show and Hide.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
	public class MatchmakingStatusView : BaseUIView
	{
		[SerializeField]
		private TMP_Text labelText;

		[SerializeField]
		private TMP_Text countText;

		protected override void LateAwake()
		{
			base.LateAwake();

			Init(gameObject.name, null);
		}

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);

			// Every Init resets the display to "0/0".
			UpdateStatus(0, 0);
		}

		public void UpdateStatus(uint mercenaryCount, uint totalMercenaryCount)
		{
			countText.text = $"{mercenaryCount}/{totalMercenaryCount}";
		}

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
	}
}

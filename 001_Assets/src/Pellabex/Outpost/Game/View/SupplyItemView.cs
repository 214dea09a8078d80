/*
 * Item view whose parachute and shadow appear and disappear with the item. The parachute is taken
 * off once the item comes down to a height of 0.05 or less.
 */
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
	public class SupplyItemView : ItemView
	{
		[SerializeField]
		private GameObject shadow = default;
		[SerializeField]
		private Transform parachute = default;

		private bool dropped = false;

		public override void Show()
		{
			base.Show();
			parachute.gameObject.SetActive(true);
			shadow.SetActive(true);
		}

		public override void Hide()
		{
			base.Hide();
			parachute.gameObject.SetActive(false);
			shadow.SetActive(false);
		}

		protected override void Update()
		{
			base.Update();

			// The dropped flag makes the landing check act once; Reset clears it and shows the
			// parachute again.
			if (dropped)
			{
				return;
			}

			if (transform.position.y > 0.05f)
			{
				return;
			}

			dropped = true;
			parachute.gameObject.SetActive(false);
		}

		public override void Reset()
		{
			dropped = false;
			parachute.gameObject.SetActive(true);
		}
	}
}

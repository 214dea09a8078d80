/*
 * Attaches a pooled tutorial popup to the entity on this object, showing the text for a locale id.
 * The entity's status view is hidden while the popup is up. Show and Hide switch the popup and the
 * status view in opposite directions. OnDestroy brings the status view back and returns the popup
 * to the pool.
 */
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View
{
	public class TutorialPopupBoxTracker : MonoBehaviour
	{
		private static Color DefaultTextColor = Color.white;

		private TutorialPopupBoxView tutorialPopupBoxView;

		public void Init(string localeId)
		{
			CreatePopupBoxView(localeId);
		}

		private void CreatePopupBoxView(string localeId)
		{
			// Display Popup Box GameObject
			if (tutorialPopupBoxView == null)
			{
				tutorialPopupBoxView = OutpostGameObjectPoolManager.Instance.Get<TutorialPopupBoxView>();
				tutorialPopupBoxView.gameObject.name = "TutorialPopupBoxView";

				tutorialPopupBoxView.gameObject.transform.SetParent(GameUIView.Instance.EntityStatusContainerRectTransform, false);
				tutorialPopupBoxView.Init(tutorialPopupBoxView.gameObject.name, null, GetComponent<EntityView>(), localeId);

				var statusView = GetComponent<IStatusView>();
				if (statusView != null)
				{
					statusView.HideStatus();
				}
			}
		}

		public void Init(string localeId, Color textColor)
		{
			Init(localeId);
			CreatePopupBoxView(localeId);
		}

		private void OnDestroy()
		{
			var statusView = GetComponent<IStatusView>();
			// The status view is shown only while this GameObject has not been destroyed as a
			// Unity object.
			if (statusView != null && !(gameObject.Equals(null)) && gameObject != null)
			{
				statusView.ShowStatus();
			}
			OutpostGameObjectPoolManager.Instance.Return(tutorialPopupBoxView);
		}

		public void Hide()
		{
			var statusView = GetComponent<IStatusView>();
			if (statusView != null)
			{
				statusView.ShowStatus();
			}

			tutorialPopupBoxView.Hide();
		}

		public void Show()
		{
			var statusView = GetComponent<IStatusView>();
			if (statusView != null)
			{
				statusView.HideStatus();
			}

			tutorialPopupBoxView.Show();
		}
	}
}

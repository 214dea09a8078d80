/*
 * Shows a modal popup with a title, body text, a close button and as many option buttons as are
 * serialized. Init fills the texts, shows the disabling overlay on the foreground layer and
 * listens once for a click on it, which closes the popup like the close button does. Closing or
 * picking an option calls the matching callback passed to Init, then the matching event, then
 * destroys the view. OnDestroy removes the event subscribers and hides the overlay.
 */
using System;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Parzival.UI.Components
{
	public class PopupView : BaseUIView
	{
		public delegate void ClosedEventHandler(PopupView source);
		public delegate void OptionSelectedEventHandler(PopupView source, uint optionIndex);

		public event ClosedEventHandler Closed;
		public event OptionSelectedEventHandler OptionSelected;

		[SerializeField] private TMP_Text titleText;
		[SerializeField] private TMP_Text bodyText;
		[SerializeField] private Button closeButton;
		[SerializeField] private Button[] optionButtons = null;
		[SerializeField] private TMP_Text[] optionButtonText = null;

		private Action closeCallback;
		private Action<uint> optionSelectedCallback;

		public void Init(string id, BaseUIView parent, Locale titleLocale, Locale bodyLocale,
			Locale[] optionLocales = null, Action closeCallback = null, Action<uint> optionSelectedCallback = null)
		{
			base.Init(id, parent);

			this.closeCallback = closeCallback;
			this.optionSelectedCallback = optionSelectedCallback;

			titleText.ApplyLocale(titleLocale);
			bodyText.ApplyLocale(bodyLocale);

			// Buttons are shown only for indices that have a locale: four buttons with two locales
			// show the first two and hide the others. optionButtonText needs an entry for each
			// shown button.
			for (var i = 0; i < optionButtons.Length; i++)
			{
				if (optionLocales != null && i < optionLocales.Length)
				{
					optionButtonText[i].ApplyLocale(optionLocales[i]);
					optionButtons[i].gameObject.SetActive(true);
				}
				else
				{
					optionButtons[i].gameObject.SetActive(false);
				}
			}

			// Once means a single overlay click triggers the close; DisableClose removes this
			// listener for popups that must not be dismissed that way.
			EventManager.Once(DisableOverlayView.EventMouseDown, DisableOverlayOnMouseDown);

			UIManager.ShowDisableOverlay(UILayer.Foreground);
		}

		private void DisableOverlayOnMouseDown(object source, object data0, object data1)
		{
			CloseButtonClick();
		}

		public override void Enable(bool recursively = true)
		{
			base.Enable(recursively);

			closeButton.interactable = true;
			foreach (var button in optionButtons)
			{
				button.interactable = true;
			}
		}

		public override void Disable(bool recursively = true)
		{
			base.Disable(recursively);

			closeButton.interactable = false;
			foreach (var button in optionButtons)
			{
				button.interactable = false;
			}
		}

		public void DisableClose()
		{
			closeButton.gameObject.SetActive(false);
			
			EventManager.Unregister(DisableOverlayView.EventMouseDown, DisableOverlayOnMouseDown);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (Closed != null)
			{
				foreach (var del in Closed.GetInvocationList())
				{
					// ReSharper disable once DelegateSubtraction
					Closed -= (ClosedEventHandler)del;
				}
			}
			
			if (OptionSelected != null)
			{
				foreach (var del in OptionSelected.GetInvocationList())
				{
					// ReSharper disable once DelegateSubtraction
					OptionSelected -= (OptionSelectedEventHandler)del;
				}
			}
			
			UIManager.HideDisableOverlay();
			UIManager.ShowDisableOverlay(UILayer.Foreground, 2);
			UIManager.HideDisableOverlay();
		}

		[UsedImplicitly]
		public void CloseButtonClick()
		{
			// Ignored when the view is not active, so a disabled popup cannot be closed from here.
			if (!Active) return;
			
			if (closeCallback != null) closeCallback();
			if (Closed != null) Closed(this);
			
			this.SafeDestroy();
		}

		[UsedImplicitly]
		public void OptionButtonClick(int index)
		{
			if (!Active) return;
			
			if (optionSelectedCallback != null) optionSelectedCallback((uint) index);
			if (OptionSelected != null) OptionSelected(this, (uint) index);
			
			this.SafeDestroy();
		}

		protected override bool OnAndroidBackButton()
		{
			// Back closes the popup only while the close button exists and is interactable, which
			// Disable turns off.
			if (!Disposed && closeButton != null && closeButton.interactable)
			{
				CloseButtonClick();
			}

			return false;
		}
	}
}

/*
 * Observer HUD made of a chat view set up with the view, a bet panel initialised on its first
 * showing, and two toggle buttons. The death-bet and event-trigger buttons each flip a mode in
 * GameController and show or clear a special vignette with a hint. Turning the event trigger on
 * first turns an active death bet off. The event-trigger overlay also serves as a reload bar that
 * a tween drains after each disable, and LateAwake initialises the whole view with no parent.
 */
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Senso.Model.Config;
using JetBrains.Annotations;

namespace Pellabex.Outpost.Game.View.UI
{
	public class ObserverView : BaseUIView
	{

        [SerializeField]
		private ChatView chatView;
		public ChatView ChatView
		{
			get { return chatView; }
		}

        [SerializeField]
		private BetPanelView betPanelView;
		public BetPanelView BetPanelView
		{
			get { return betPanelView; }
		}

		[SerializeField]
		private Button deathBetButton;
        [SerializeField]
        private Image deathBetButtonDisableOverlayImage;
	    [SerializeField]
	    private Image deathBetButtonIcon;

        [SerializeField]
        private Button eventTriggerButton;
        [SerializeField]
        private Image eventTriggerButtonDisableOverlayImage;
        [SerializeField]
        private Image eventTriggerButtonIcon;

	    /// <summary>
	    /// Drains the event-trigger overlay; kept so a new cooldown, an enable or a hide can stop
	    /// the previous one.
	    /// </summary>
	    private GoTween eventTriggetButtonLoadTween;
	    /// <summary>
	    /// Seconds the overlay takes to drain after DisableEventTriggerButton; being public, Unity
	    /// lets it be set in the inspector.
	    /// </summary>
	    public float EventTriggerReloadTime = 1.0f;

        protected override void LateAwake()
        {
            base.LateAwake();

            // Self-initialises with the GameObject name as id and no parent.
            this.Init(  this.gameObject.name, null  );
        }
        
		
		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);
			
			chatView.Init(chatView.gameObject.name, this);

		    // The trigger icon is always taken from the event_0 config entry and loaded from the
		    // initial bundle.
		    var eventConfig = ConfigManager.ConfigModel.GetEventById("event_0");
		    eventTriggerButtonIcon.sprite = AssetManager.LoadFromBundleAndPath<Sprite>("initial", $"Assets/Outpost/Textures/UI/EventIcons/ui_eventicon_{eventConfig.Icon}.png");

            AddChildrenUIView(chatView);

            // Both buttons start locked with a full overlay; their GameObjects are not deactivated
            // here.
            HideDeathBetButton();
            HideEventTriggerButton();
        }
		
		public override void Enable(bool recursively = true)
		{
			base.Enable(recursively);
			
			// Only the death-bet button follows Enable and Disable; the event-trigger button is
			// driven by its own methods.
			deathBetButton.interactable = true;
		}
		
		public override void Disable(bool recursively = true)
        {
	        base.Disable(recursively);
	        
			deathBetButton.interactable = false;
		}
		
		
		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated, recursively);

		    // Show and Hide also switch the view's canvas on and off.
		    EnableCanvas();
		}
		
		
		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);

		    DisableCanvas();
		}

    	
		public void ShowBetPanel()
		{
			// The bet panel is initialised and registered as a child only the first time it is
			// shown.
			if ( !betPanelView.Initialised )
			{
                betPanelView.Init(  betPanelView.gameObject.name, this  );
                AddChildrenUIView( betPanelView );
			}
			
			betPanelView.gameObject.SetActive( true );
            betPanelView.Show(  false, true );
		}


		public void HideBetPanel()
		{
            betPanelView.gameObject.SetActive( false );
            betPanelView.Hide(  false, true );
		}
        

        /// <summary>
        /// Makes the button visible with a clear overlay and lets it take clicks.
        /// </summary>
        public void ShowDeathBetButton() {
            deathBetButton.gameObject.SetActive(true);
            deathBetButtonIcon.color = Color.white;
            deathBetButtonDisableOverlayImage.fillAmount = 0.0f;
            deathBetButton.interactable = true;
        }
		
		
		public void HideDeathBetButton()
		{
		    // Hiding while the mode is active clears its vignette, but the mode in GameController
		    // is left as it is.
		    if (GameController.Instance.IsDeathBetActive) {
		        UIManager.DeactivateVignetteSpecial();
		    }

            // A hidden button is locked under a full overlay while its GameObject stays active.
            deathBetButtonIcon.color = Color.white;
            deathBetButtonDisableOverlayImage.fillAmount = 1.0f;
            deathBetButton.interactable = false;
		}
        
        public void ShowEventTriggerButton() {  
            eventTriggerButton.gameObject.SetActive( true );
            eventTriggerButtonIcon.color = Color.white;
        }
		
		
		public void HideEventTriggerButton()
		{
		    if (GameController.Instance.IsEventTriggerActive) {
		        UIManager.DeactivateVignetteSpecial();
		    }

		    // Stops any reload first so the tween cannot drain the full overlay set just below.
		    DestroyEventTriggetButtonLoadTween();
            eventTriggerButtonIcon.color = Color.white;
		    eventTriggerButtonDisableOverlayImage.fillAmount = 1.0f;
            eventTriggerButton.interactable = false;
		}

	    public void EnableEventTriggerButton() {
	        // Cancels a running reload, then unlocks the button at once with a clear overlay.
	        DestroyEventTriggetButtonLoadTween();
	        eventTriggerButton.interactable = true;
	        eventTriggerButtonDisableOverlayImage.fillAmount = 0;
            eventTriggerButtonIcon.color = Color.white;
        }

        public void DisableEventTriggerButton() {
            if (GameController.Instance.IsEventTriggerActive) {
                UIManager.DeactivateVignetteSpecial();
            }

            // Locks the button and refills the overlay, then drains it to 0 over
            // EventTriggerReloadTime as a cooldown display; the button stays locked until
            // EnableEventTriggerButton is called.
            eventTriggerButton.interactable = false;
            eventTriggerButtonDisableOverlayImage.fillAmount = 1;
            eventTriggerButtonIcon.color = Color.white;

            DestroyEventTriggetButtonLoadTween();
            eventTriggetButtonLoadTween = Go.to(eventTriggerButtonDisableOverlayImage, EventTriggerReloadTime, new GoTweenConfig().floatProp("fillAmount", 0.0f, false));
	    }

	    private void DestroyEventTriggetButtonLoadTween() {
	        if (eventTriggetButtonLoadTween != null) {
	            eventTriggetButtonLoadTween.destroy();
	            eventTriggetButtonLoadTween = null;
	        }
	    }

	    
		public override void InternalDispose()
		{
            base.InternalDispose();

		    DestroyEventTriggetButtonLoadTween();
	    }

	    #region Events / Actions

        [UsedImplicitly]
		public void DeathBetButtonClick()
		{
		    // Clicks are ignored while the view is inactive.
		    if (!Active) {
		        return;
		    }

            // Toggling on turns the icon red and shows the death-bet hint vignette; toggling off
            // restores white and clears the vignette.
            if (GameController.Instance.IsDeathBetActive)
            {
                GameController.Instance.DeactivateDeathBet();
                deathBetButtonIcon.color = Color.white;
                UIManager.DeactivateVignetteSpecial();
            }
            else
            {
                GameController.Instance.ActivateDeathBet();
                deathBetButtonIcon.color = Color.red;
                UIManager.ActivateVignetteSpecial("game_death_bet_hint");
            }
		}

        [UsedImplicitly]
        public void EventTriggerButtonClick() {
            if (!Active) {
                return;
            }

            if (GameController.Instance.IsEventTriggerActive) {
                GameController.Instance.DeactivateEventTrigger();
                eventTriggerButtonIcon.color = Color.white;
                UIManager.DeactivateVignetteSpecial();
            }
            else {
                // An active death bet is switched off through its own click handler, clearing its
                // colour and vignette before the meteor hint is shown.
                if (GameController.Instance.IsDeathBetActive) {
                    DeathBetButtonClick();
                }
                GameController.Instance.ActivateEventTrigger();
                eventTriggerButtonIcon.color = Color.cyan;
                UIManager.ActivateVignetteSpecial("game_meteor_hint");
            }
        }

        #endregion
    }
    
}

/*
 * A popup that lets the local player vote for one of two mercenaries. Init stores both
 * mercenaries, sets the header and names, and loads each portrait with a filename fallback. A
 * portrait found under neither name has its image hidden. UpdateVoteCount writes the two tallies.
 * Either click, while Active, sends a reliable vote message carrying that mercenary's Id through
 * TatamiClient and hides both buttons, which no shown code shows again. Show and Hide also toggle
 * the GameObject.
 */
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Game;

namespace Pellabex.Outpost.Game.View.UI
{
	public class EventVotePopupView : BaseUIView
	{
#pragma warning disable 0649
		[SerializeField]
		private TMP_Text headerText;

		[SerializeField]
		private TMP_Text mercenary0NameText;

		[SerializeField]
		private TMP_Text mercenary1NameText;

		[SerializeField]
		private TMP_Text mercenary0VoteCountText;

		[SerializeField]
		private TMP_Text mercenary1VoteCountText;

		[SerializeField]
		private Image mercenary0Image;

		[SerializeField]
		private Image mercenary1Image;

		[SerializeField]
		private Button mercenary0Button;

		[SerializeField]
		private Button mercenary1Button;
#pragma warning restore 0649

		/// <summary>
		/// Kept so the click handlers can send the chosen mercenary's Id.
		/// </summary>
		private Mercenary mercenary0;
		private Mercenary mercenary1;

		public EventVotePopupView()
		{
			
		}

		public void Init(string id, BaseUIView parent, Mercenary mercenary0, Mercenary mercenary1)
		{
			base.Init(id, parent);

			this.mercenary0 = mercenary0;
			this.mercenary1 = mercenary1;

			LocalisationManager.ApplyLocaleId(this.headerText, "mercenary_vote_header");
			LocalisationManager.ApplyLiteral(this.mercenary0NameText, mercenary0.Name);
			LocalisationManager.ApplyLiteral(this.mercenary1NameText, mercenary1.Name);
			// The "mercenaries" bundle is tried first with the "_sprite.png" name and then with
			// the plain ".png" name.
			Sprite mercenary0Portrait = AssetManager.LoadFromBundleAndPath<Sprite>(
				"mercenaries", 
				string.Format("Assets/Outpost/Textures/Mercenary/{0}_sprite.png", mercenary0.CmClass.PortraitId)
			);
			if (mercenary0Portrait == null)
			{
				mercenary0Portrait = AssetManager.LoadFromBundleAndPath<Sprite>(
					"mercenaries", 
					string.Format("Assets/Outpost/Textures/Mercenary/{0}.png", mercenary0.CmClass.PortraitId)
				);
			}

			// If neither load succeeds, the image object is deactivated instead of keeping its
			// previous sprite.
			if (mercenary0Portrait != null)
			{
				this.mercenary0Image.sprite = mercenary0Portrait;
			}
			else
			{
				this.mercenary0Image.gameObject.SetActive(false);
			}

			// Same two-step lookup and hiding for the second mercenary.
			Sprite mercenary1Portrait = AssetManager.LoadFromBundleAndPath<Sprite>(
				"mercenaries", 
				string.Format("Assets/Outpost/Textures/Mercenary/{0}_sprite.png", mercenary1.CmClass.PortraitId)
			);
			if (mercenary1Portrait == null)
			{
				mercenary1Portrait = AssetManager.LoadFromBundleAndPath<Sprite>(
					"mercenaries", 
					string.Format("Assets/Outpost/Textures/Mercenary/{0}.png", mercenary1.CmClass.PortraitId)
				);
			}

			if (mercenary1Portrait != null)
			{
				this.mercenary1Image.sprite = mercenary1Portrait;
			}
			else
			{
				this.mercenary1Image.gameObject.SetActive(false);
			}

		}

		/// <summary>
		/// Counts are written as plain literal numbers, not through a locale id.
		/// </summary>
		public void UpdateVoteCount(int voteCount0, int voteCount1)
		{
			LocalisationManager.ApplyLiteral(this.mercenary0VoteCountText, voteCount0.ToString());
			LocalisationManager.ApplyLiteral(this.mercenary1VoteCountText, voteCount1.ToString());
		}

		/// <summary>
		/// Enable and Disable ignore the caller's recursively argument and always pass false to
		/// base, then set both buttons' interactable state.
		/// </summary>
		public override void Enable(bool recursively = true)
		{
			base.Enable(false);

			this.mercenary0Button.interactable = true;
			this.mercenary1Button.interactable = true;
		}

		public override void Disable(bool recursively = true)
		{
			base.Disable(false);

			this.mercenary0Button.interactable = false;
			this.mercenary1Button.interactable = false;
		}

		/// <summary>
		/// Show and Hide follow the base call with a matching SetActive on this GameObject.
		/// </summary>
		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated,recursively);
			this.gameObject.SetActive(true);
		}
		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated,recursively);
			this.gameObject.SetActive(false);
		}

		[UsedImplicitly]
		public void Mercenary0ButtonClick()
		{
			if (!this.Active)
			{
				return;
			}
			// Sends the vote reliably with mercenary0's Id. Hiding both buttons afterward means
			// this popup's buttons cannot cast a second vote.
			GameController.Instance.TatamiClient.SendReliable(TatamiMessage.GetEventVoteMessage(this.mercenary0.Id));
			this.mercenary0Button.gameObject.SetActive(false);
			this.mercenary1Button.gameObject.SetActive(false);
		}

		[UsedImplicitly]
		public void Mercenary1ButtonClick()
		{
			if (!this.Active)
			{
				return;
			}
			// Same as the first handler, voting with mercenary1's Id.
			GameController.Instance.TatamiClient.SendReliable(TatamiMessage.GetEventVoteMessage(this.mercenary1.Id));
			this.mercenary0Button.gameObject.SetActive(false);
			this.mercenary1Button.gameObject.SetActive(false);
		}
	}
}

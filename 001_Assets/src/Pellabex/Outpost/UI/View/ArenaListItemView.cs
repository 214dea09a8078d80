/*
 * Shows one row of the arena ladder, with the arena's icon, number, title, medal requirement and
 * the mercenaries that this arena unlocks. Arena numbers are 1-based and the user's arena index is
 * 0-based, so arena N counts as reached when the index is at least N − 1 and as current when it
 * equals N − 1. Init stores this state and builds the mercenary list. Refresh accepts a new user
 * index, recolours the icon and rebuilds the list. While the starburst is enabled, Update rotates
 * it.
 */
using System;
using System.Collections.Generic;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Config;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
	public class ArenaListItemView : BaseUIView
	{
		#region private Fields
		/// <summary>
		/// The locked tint keeps the icon's colour but drops its alpha to 0.4, so the icon shows
		/// dimmed.
		/// </summary>
		private readonly Color lockedIconColor = new Color(1, 1, 1, 0.4f);
		private readonly Color unlockedIconColor = Color.white;
		#endregion

		#region Serializables

		[SerializeField]
		private Image iconImage;

		[SerializeField]
		private Image starburstImage;

		[SerializeField]
		private TMPro.TMP_Text arenaNumberText;

		[SerializeField]
		private TMPro.TMP_Text arenaTitleText;

		[SerializeField]
		private TMPro.TMP_Text unlockedMercenariesText;

		[SerializeField]
		private TMPro.TMP_Text medalsRequiredText;

		[SerializeField]
		private GameObject medalsRequiredContainer;

		[SerializeField]
		private RectTransform mercenaryListContainer;

		[SerializeField]
		private GameObject listItemMercenaryGameObject;

		[SerializeField]
		private GameObject listItemMercenaryDisabledGameObject;

		[SerializeField]
		private GameObject popupVanishingTextGameObject;

		#endregion

		#region Non-serializables
		public int ArenaNumber { get; private set; }

		private AppUser appUserInstance;
		private uint userArenaIndex;
		/// <summary>
		/// Degrees added to the starburst's z rotation each frame, so the spin rate follows the
		/// frame rate.
		/// </summary>
		private const float rotationSpeed = 0.5f;
		
		[NonSerialized]
		private List<CMClass> unlockedMercenaries;
		
		#endregion

		/// <summary>
		/// Example: with arenaNumber 3 and userArenaIndex 2, the icon is fully white and the
		/// starburst shows. With userArenaIndex 1, the icon is dimmed and the starburst is hidden.
		/// </summary>
		public void Init(string id, BaseUIView parent, Sprite arenaIcon, int arenaNumber, string arenaNameLocaleId,
			int medalsRequired, List<CMClass> unlockedMercenaries, uint userArenaIndex)
		{
			base.Init(id, parent);

			ArenaNumber = arenaNumber;
			appUserInstance = AppUser.Instance;
			this.userArenaIndex = userArenaIndex;
			this.unlockedMercenaries = unlockedMercenaries;

			// Set base info
			iconImage.sprite = arenaIcon;
			iconImage.color = userArenaIndex >= arenaNumber - 1 ? unlockedIconColor : lockedIconColor;
			starburstImage.enabled = userArenaIndex == arenaNumber - 1;
			LocalisationManager.ApplyFormattedLocaleId(arenaNumberText, "numbered_arena", arenaNumber);
			LocalisationManager.ApplyLocaleId(arenaTitleText, arenaNameLocaleId);
			LocalisationManager.ApplyLocaleId(unlockedMercenariesText, "unlocked_mercenaries_label");
			LocalisationManager.ApplyLiteral(medalsRequiredText, medalsRequired.ToString());
			// A medal requirement of 0 hides the requirement container entirely.
			medalsRequiredContainer.SetActive(medalsRequired != 0);
			
			// Fill the container
			FillMercenaryContainer();
		}
		
		private void Update()
		{
			if(starburstImage.enabled == false)
				return;
			
			var euler = starburstImage.transform.localRotation.eulerAngles;
			starburstImage.transform.localRotation = Quaternion.Euler(new Vector3(euler.x, euler.y, euler.z + rotationSpeed));
		}
		
		/// <summary>
		/// Each mercenary falls into one of three cases. A mercenary the user owns gets a normal
		/// item built from the user's own data. A mystery mercenary, or any mercenary in an arena
		/// the user has not reached, gets a locked item. Any other mercenary gets a normal item
		/// built from a placeholder UserMercenary.
		/// </summary>
		private void FillMercenaryContainer()
		{
			foreach (var mercenary in unlockedMercenaries)
			{
				var playerHasMerc = appUserInstance.MercenaryClassMap.ContainsKey(mercenary.Id);
				if (playerHasMerc)
				{
					CreateUnlockedMercenaryItem(mercenary, true);
				}
				else if (mercenary.IsMystery || userArenaIndex < ArenaNumber - 1)
				{
					CreateLockedMercenaryItem(mercenary);
				}
				else
				{
					CreateUnlockedMercenaryItem(mercenary, false);
				}
			}
		}

		private void CreateUnlockedMercenaryItem(CMClass mercenary, bool hasMerc)
		{
			// The sprite is looked up first under the id with a "_sprite" suffix and then under
			// the bare portrait id.
			var mercenarySprite = AssetManager.GetObject<Sprite>($"{mercenary.PortraitId}_sprite");
			if (mercenarySprite == null)
			{
				mercenarySprite = AssetManager.GetObject<Sprite>($"{mercenary.PortraitId}");
			}
			
			var itemView = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenaryItemView>(
				listItemMercenaryGameObject, "MercenaryItemView", mercenaryListContainer, false);

			UserMercenary userMercenary = hasMerc ? appUserInstance.GetMercenaryByClassId(mercenary.Id) : new UserMercenary(0, mercenary.Id, 0, 1, 0);
			itemView.Init("MercenaryItemView", this, userMercenary);
			itemView.Selected += MercenaryItemViewOnSelected;
		}
		
		private void CreateLockedMercenaryItem(CMClass mercenary)
		{
			var itemView = UnityObjectUtils.InstantiateGameObjectWithComponent<LockedMercenaryItemView>(
				listItemMercenaryDisabledGameObject, "MercenaryItemView", mercenaryListContainer, false);
			// The locked item receives the 1-based arena number derived from the 0-based
			// MinArenaIndex, and that number comes back through Selected as arenaLock.
			itemView.Init("LockedMercenaryItemView", this, mercenary.MinArenaIndex + 1);
			itemView.Selected += LockedMercenaryItemViewOnSelected;
		}
		
		private void MercenaryItemViewOnSelected(MercenaryItemView source)
		{
			UIManager.ShowMercenaryInfoPopup(source.UserMercenary);
		}

		private void LockedMercenaryItemViewOnSelected(int arenaLock)
		{
			var popupTextInstance = UnityObjectUtils.InstantiateGameObjectWithComponent<VanishingTextPopupView>(
				popupVanishingTextGameObject, "VanishingTextPopupView", UIManager.GetCanvas(UILayer.Foreground), false);
			// The vanishing popup is placed on the foreground canvas so that it is not clipped by
			// the ladder's scroll area.
			popupTextInstance.Init("unlocks_at_arena_label", arenaLock.ToString());
		}

		/// <summary>
		/// Recomputes the same lock and current-arena state as Init from the new index. Old
		/// mercenary items are cleared before the list is rebuilt, which prevents duplicate
		/// entries.
		/// </summary>
		public void Refresh(uint newArenaIndex)
		{
			userArenaIndex = newArenaIndex;
			iconImage.color = userArenaIndex >= ArenaNumber - 1 ? unlockedIconColor : lockedIconColor;
			starburstImage.enabled = userArenaIndex == ArenaNumber - 1;
			ClearMercenaries();
			FillMercenaryContainer();
		}

		private void ClearMercenaries()
		{
			for (int i = 0; i < mercenaryListContainer.childCount; i++)
			{
				mercenaryListContainer.GetChild(i).SafeDestroy();
			}
		}
	}
}

/*
 * Shows the user's current arena as an icon with its number and name label. It subscribes to
 * AppUser's PropertyChanged in Init and refreshes whenever ArenaIndex changes, then unsubscribes
 * in OnDestroy. A click opens an ArenaProgressionPanel on the foreground canvas.
 */
using System.ComponentModel;
using JetBrains.Annotations;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
	public class ArenaView : BaseUIView
	{
		#region Serializables

		[SerializeField]
		private Image iconImage;

		[SerializeField]
		private TMPro.TMP_Text arenaText;

		[SerializeField]
		private TMPro.TMP_Text nameText;

		[SerializeField]
		private Button button;

		[SerializeField]
		private GameObject arenaProgressionPanelPrefabGameObject;

		#endregion

		#region Overrides

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);
			AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;
			Refresh();
		}

		private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			switch (propertyChangedEventArgs.PropertyName)
			{
				// Other property changes are ignored, so only a change of ArenaIndex triggers a
				// refresh.
				case nameof(AppUser.ArenaIndex):
					Refresh();
					break;
			}
		}

		private void Refresh()
		{
			var appUser = AppUser.Instance;
			var arena = ConfigManager.ConfigModel.GetArenaByIndex(appUser.ArenaIndex);

			// The lookup tries the "_sprite" suffixed id first and falls back to the bare prefab
			// id.
			var arenaPortraitSprite = AssetManager.GetObject<Sprite>($"{arena.PrefabId}_sprite");
			if (arenaPortraitSprite == null)
			{
				arenaPortraitSprite = AssetManager.GetObject<Sprite>($"{arena.PrefabId}");
			}

			iconImage.sprite = arenaPortraitSprite;
			iconImage.gameObject.SetActive(true);
			// The label shows the 1-based arena number, so index 0 is displayed as 1.
			LocalisationManager.ApplyFormattedLocaleId(arenaText, "arena_label", (arena.Index+1).ToString());
			LocalisationManager.ApplyLocaleId(nameText, arena.NameLocaleId);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// The check avoids touching a singleton that is already gone during teardown.
			if (AppUser.Instance != null)
			{
				AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
			}
		}

		#endregion

		#region Input

		// The arena widget opens the arena ladder, as the main menu's setting button opens its panel
		[UsedImplicitly]
		public void ButtonClick()
		{
			// Clicks are ignored while the view is inactive.
			if (!Active)
			{
				return;
			}

			var panel = UnityObjectUtils.InstantiateGameObjectWithComponent<ArenaProgressionPanel>(arenaProgressionPanelPrefabGameObject, "ArenaProgressionPanel", UIManager.GetCanvas(UILayer.Foreground), false);
			// Init is called without the rank-up flag, so the panel just snaps to the current
			// arena.
			panel.Init(panel.gameObject.name, this);
		}

		#endregion
	}
}

/*
 * Panel listing every configured arena as an ArenaListItemView inside a scroll view, scrolled to
 * the user's arena. With showArenaRankUpEffect, the panel first shows the previous arena as
 * current, blocks input with an overlay and waits rankUpStartDelay. It then tweens the scroll down
 * one arena. When the tween completes, it advances currentArenaIndex, pulses the new row's scale
 * and refreshes both affected rows. The panel destroys itself through the close button or the
 * Android back button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Config;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
	public class ArenaProgressionPanel : BaseUIView
	{
		#region Serializables

		[SerializeField]
		private Button closeButton;

		[SerializeField]
		private TMPro.TMP_Text closeButtonLabel;

		[SerializeField]
		private GameObject listItemArenaGameObject;

		[SerializeField]
		private Transform listArenaContainerTransform;

		[SerializeField]
		private ScrollRect listScroll;

		#endregion
		#region NonSerializables

		private List<ArenaListItemView> listItemViews;
		[NonSerialized]
		private CMClass[] cmClasses;
		/// <summary>
		/// 0-based index of the arena shown as current; during the rank-up effect it lags the
		/// user's real index by one until the scroll completes.
		/// </summary>
		private uint currentArenaIndex;

		private const float rankUpStartDelay = 1.5f;
		private const float rankUpScrollTime = 2.0f;
		private const float scaleEffectTime = 0.1f;
		private const float scaleSize = 1.3f;

		#endregion

		public void Init(string id, BaseUIView parent, bool showArenaRankUpEffect = false)
		{
			base.Init(id, parent);
			closeButtonLabel.ApplyLocale("reward_panel_close_button");
			cmClasses = ConfigManager.ConfigModel.Classes;
			
			// For the effect, the panel starts one arena back, clamped at 0. Example: for a user
			// at ArenaIndex 3, the panel starts at 2, snaps to arena number 3, scrolls to arena
			// number 4, then advances to index 3.
			currentArenaIndex = showArenaRankUpEffect
				? AppUser.Instance.ArenaIndex == 0 ? AppUser.Instance.ArenaIndex : AppUser.Instance.ArenaIndex - 1
				: AppUser.Instance.ArenaIndex;
			
			InitArenaList();
			
			// Forces the layout to run now so that the rows' localPositions are valid before
			// SnapToCurrentArena reads them.
			Canvas.ForceUpdateCanvases();
			SnapToCurrentArena();

			if (showArenaRankUpEffect)
			{
				ArenaRankUpEffect();
			}
		}
		
		/// <summary>
		/// The rows are instantiated from the last arena to the first, so the last arena sits first
		/// in the container. Reversing the list afterwards makes listItemViews[i] match
		/// arenaList[i] again, which the rank-up completion relies on.
		/// </summary>
		private void InitArenaList()
		{
			var arenaList = ConfigManager.ConfigModel.Arenas;
			listItemViews = new List<ArenaListItemView>();
			for (int i = arenaList.Length - 1; i >= 0; i--)
			{
				var arena = arenaList[i];
				AddArenaListItem(arena);
			}
			listItemViews.Reverse();
		}
		
		private void AddArenaListItem(CMArena cmArena)
		{
			var arenaPortraitSprite = AssetManager.GetObject<Sprite>($"{cmArena.PrefabId}_sprite");
			if (arenaPortraitSprite == null)
			{
				arenaPortraitSprite = AssetManager.GetObject<Sprite>($"{cmArena.PrefabId}");
			}

			var itemView = UnityObjectUtils.InstantiateGameObjectWithComponent<ArenaListItemView>(listItemArenaGameObject, "ArenaListItemView", listArenaContainerTransform, false);

			var unlockedMercenaries = GetUnlockedMercenaries(cmArena.Index);
			
			itemView.Init(itemView.gameObject.name, this, arenaPortraitSprite, cmArena.Index + 1, cmArena.NameLocaleId, cmArena.Medals, unlockedMercenaries, currentArenaIndex);
			AddChildrenUIView(itemView);
			listItemViews.Add(itemView);
		}

		/// <summary>
		/// Collects the classes whose MinArenaIndex equals this arena's index, in config order; an
		/// arena with none gets an empty list.
		/// </summary>
		private List<CMClass> GetUnlockedMercenaries(int arenaIndex)
		{
			var unlockedMercs = new List<CMClass>();
			for (int i = 0; i < cmClasses.Length; i++)
			{
				if (cmClasses[i].MinArenaIndex != arenaIndex) { continue; }
				unlockedMercs.Add(cmClasses[i]);
			}
			return unlockedMercs;
		}

		private void SnapToCurrentArena()
		{
			//This is our arena view
			float targetPositionY = GetTargetArenaPosition((int) currentArenaIndex + 1);

			SetScrollPosition(targetPositionY);
		}

		/// <summary>
		/// Returns the negated local y of the row with the given 1-based number, so the content
		/// moves up by that row's offset. It returns 0 when no row matches.
		/// </summary>
		private float GetTargetArenaPosition(int targetArenaNumber)
		{
			//Look for the target arena
			foreach (var listItemView in listItemViews)
			{
				if (listItemView.ArenaNumber != targetArenaNumber){continue;}
				Vector3 arenaPosition = listItemView.transform.localPosition;
				return arenaPosition.y *-1;
			}

			return 0f;
		}

		private void SetScrollPosition(float targetPositionY)
		{
			listScroll.content.anchoredPosition = new Vector2(listScroll.content.anchoredPosition.x, targetPositionY);
		}
		
		private void ArenaRankUpEffect()
		{
			UIManager.ShowDisableOverlay(UILayer.Uberground, 2, new Color(1f,1f,1f,0f));

			// The string must match the coroutine method's name, because the coroutine is started
			// by name.
			StartCoroutine("ArenaRankUpEffectDelay");
		}
		
		private IEnumerator ArenaRankUpEffectDelay()
		{
			yield return new WaitForSeconds(rankUpStartDelay);
			ScrollToNewArena();
		}

		private void ScrollToNewArena()
		{
			//This is our arena view
			float targetPositionY = GetTargetArenaPosition((int)currentArenaIndex + 2);

			var config = new GoTweenConfig();
			config.anchoredPosition(new Vector2(listScroll.content.anchoredPosition.x, targetPositionY));
			config.easeType = GoEaseType.SineOut;
			config.onCompleteHandler = OnArenaRankUpEffectComplete;

			GoTween tween = Go.to(listScroll.content, rankUpScrollTime, config);
			tween.play();
		}

		/// <summary>
		/// The incremented index addresses the newly reached row, and the row before it loses its
		/// current-arena state. The overlay shown in ArenaRankUpEffect is hidden here.
		/// </summary>
		private void OnArenaRankUpEffectComplete(AbstractGoTween tween)
		{
			tween?.destroy();
			currentArenaIndex++;
			
			ArenaScaleEffect();
			
			listItemViews[(int)currentArenaIndex].Refresh(currentArenaIndex);
			listItemViews[(int)currentArenaIndex-1].Refresh(currentArenaIndex);
			
			UIManager.HideDisableOverlay();
		}

		/// <summary>
		/// With PingPong and 2 iterations, the row scales up to 1.3 over 0.1 s and back over
		/// another 0.1 s.
		/// </summary>
		private void ArenaScaleEffect()
		{
			var listItemTransform = listItemViews[(int) currentArenaIndex].transform;
			
			var config = new GoTweenConfig();
			config.scale(scaleSize);
			config.easeType = GoEaseType.SineOut;
			config.loopType = GoLoopType.PingPong;
			config.iterations = 2;

			GoTween tween = Go.to(listItemTransform, scaleEffectTime, config);
			tween.play();
		}

		public override void Enable(bool recursively = true)
		{
			base.Enable(recursively);
			closeButton.interactable = true;
		}

		public override void Disable(bool recursively = true)
		{
			base.Disable(recursively);
			closeButton.interactable = false;
		}

		/// <summary>
		/// Ignored while the panel is inactive; otherwise the panel destroys itself.
		/// </summary>
		[UsedImplicitly]
		public void CloseButtonClick()
		{
			if (!Active)
			{
				return;
			}

			this.SafeDestroy();
		}

		protected override bool OnAndroidBackButton()
		{
			// The back button closes the panel only while the close button is interactable, so it
			// follows the same Enable/Disable state.
			if (!Disposed && closeButton != null && closeButton.interactable)
			{
				CloseButtonClick();
			}
			return false;
		}
	}
}

using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
	/// <summary>
	/// 未解锁佣兵项
	/// </summary>
	public class LockedMercenaryItemView : BaseUIView
	{
		/// <summary>
		/// Receives the ArenaLock value of the clicked item.
		/// </summary>
		public delegate void SelectedEventHandler(int arenaLock);

		[SerializeField] private Button button;

		public int ArenaLock { get; private set; }

		public event SelectedEventHandler Selected;

		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="id"></param>
		/// <param name="parent"></param>
		/// <param name="arenaLock"></param>
		public void Init(string id, BaseUIView parent, int arenaLock)
		{
			base.Init(id, parent);

			ArenaLock = arenaLock;
		}

		/// <summary>
		/// 激活
		/// </summary>
		/// <param name="recursively"></param>
		public override void Enable(bool recursively = true)
		{
			// The button's interactability follows Enable and Disable.
			base.Enable(recursively);

			button.interactable = true;
		}

		/// <summary>
		/// 禁用
		/// </summary>
		/// <param name="recursively"></param>
		public override void Disable(bool recursively = true)
		{
			base.Disable(recursively);

			button.interactable = false;
		}

		/// <summary>
		/// 点击事件
		/// </summary>
		[UsedImplicitly]
		public void ButtonClick()
		{
			// Clicks are ignored while inactive, so Selected only fires for an active item,
			// carrying its ArenaLock.
			if (!Active)
			{
				return;
			}

			if (Selected != null)
			{
				Selected(ArenaLock);
			}
		}
	} // class
} // namespace

/*
 * Hosts quest-event pop-up rows drawn from a pool, with at most one live row per quest id.
 * ShowQuestEvent refreshes the row already tracked for a quest, or takes a new one from the pool,
 * subscribes to its finish event and records it. When the row finishes, ReturnPoolable drops the
 * record, unsubscribes and hands the row back. Init must run first because it creates the pool
 * that the other calls use, and OnDestroy disposes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model;
using Pellabex.Outpost.Model;

namespace Pellabex.Outpost.UI.View
{
    public class QuestPanelEventView : BaseUIView
    {
        [SerializeField] private Transform viewPortTransform;
        [SerializeField] private RectTransform viewPortRectTransform;
        [SerializeField] private RectTransform questEvenViewHolderRectTransform;
        [SerializeField] private LayoutGroup questHolderLayoutGroup;

        public Transform ViewPortTransform => viewPortTransform.transform;
        public PoolManager PoolManager;
        
        private string poolId = "QuestEventItemView";
        /// <summary>
        /// Keyed by QuestId, this holds only the rows currently on screen.
        /// </summary>
        private Dictionary<uint, QuestEventItemView> questEventItemViews = new Dictionary<uint, QuestEventItemView>();
        
        public void Init(string id, BaseUIView parent, GameUserMode gameUserMode = GameUserMode.Player)
        {
            base.Init(id, parent);
            
            // Observer mode pins the row holder to the bottom centre, stacks rows from the lower
            // centre and sets the viewport's left and bottom edges flush with its parent.
            if (gameUserMode == GameUserMode.Observer)
            {
                questEvenViewHolderRectTransform.anchorMin = new Vector2(0.5f,0f);
                questEvenViewHolderRectTransform.anchorMax = new Vector2(0.5f,0f);

                questEvenViewHolderRectTransform.anchoredPosition = Vector3.zero;

                questHolderLayoutGroup.childAlignment = TextAnchor.LowerCenter;

                viewPortRectTransform.offsetMin = Vector2.zero;
            }
            
            // Rows are built by QuestEventItemFactory and reset each time they are returned.
            PoolManager = PoolingManager.CreatePoolManager(poolId, new QuestEventItemFactory(), PoolableResetType.ResetOnReturn, 10, 15);
            
            if (PoolManager != null)
            {
                Debug.LogWarning("[QuestPanelEventView.Init] Pool initialized");
            }
            else
            {
                Debug.LogWarning("[QuestPanelEventView.Init] Pool not initialized");
            }
        }

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);
            // Also toggles the GameObject so the panel's active state follows Show and Hide.
            gameObject.SetActive(true);
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);
            gameObject.SetActive(false);
        }
        
        public void ShowQuestEvent(Quest quest)
        {
            // A repeat event for a quest already on screen updates that row and restarts its timer
            // instead of adding a second row.
            if (questEventItemViews.TryGetValue(quest.QuestId, out QuestEventItemView questEventItemView))
            {
                questEventItemView.SetQuest(quest);
                return;
            }

            questEventItemView = (QuestEventItemView) PoolManager.Get(); 
            
            // An empty result from the pool is logged and the event is dropped.
            if (questEventItemView != null)
            {
                questEventItemView.SetQuest(quest);
                questEventItemView.QuestEventFinished += ReturnPoolable;
                questEventItemViews.Add(quest.QuestId, questEventItemView);
            }
            else
            {
                Debug.LogWarning("[QuestPanelEventView.ShowQuestEvent] Pool does not have views");
            }
        }

        public void ReturnPoolable(IPoolable poolable)
        {
            var questEventItemView = poolable as QuestEventItemView;
             
            // The entry is removed before Return, while the row still holds its quest, because the
            // pool resets on return and Reset nulls Quest.
            if (questEventItemViews.ContainsKey(questEventItemView.Quest.QuestId))
            {
                questEventItemViews.Remove(questEventItemView.Quest.QuestId);
            }
            
            // Without this, the next ShowQuestEvent on the reused row would add a second
            // subscription, and the row would be returned twice.
            questEventItemView.QuestEventFinished -= ReturnPoolable;
            PoolManager.Return(poolable);
        }
        
        protected override void OnDestroy()
        {
            // Disposing the pool before base teardown releases the pooled rows, and clearing the
            // field leaves no handle to a disposed manager.
            if (PoolManager != null)
            {
                PoolManager.Dispose();
                PoolManager = null;
            }

            base.OnDestroy();
        }
    }
}

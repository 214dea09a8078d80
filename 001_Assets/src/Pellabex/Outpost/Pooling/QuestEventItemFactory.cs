/*
 * Builds quest event list items for a pool. Each Create call instantiates a prefab loaded from
 * Resources, places it in the quest panel's viewport and initializes it against that panel. It
 * then registers the item as a child view and returns its IPoolable component, or null when the
 * prefab or that component is missing.
 */
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Pooling;
using UnityEngine;


namespace Pellabex.Outpost.Pooling
{
    public class QuestEventItemFactory : IPoolableFactory
    {
        /// <summary>
        /// Loaded once per factory instance, when the factory is constructed.
        /// </summary>
        private QuestEventItemView prefab = Resources.Load<QuestEventItemView>("Prefabs/BattleUI/Universal/ListItemQuestEvent");
        
        public IPoolable Create()
        {
            if (prefab == null)
            {
                // Silently do nothing at this point
                return null;
            }

            QuestPanelEventView aQuestPanel = GameUIView.Instance.QuestPanelEventView;
            QuestEventItemView aInstance = Object.Instantiate(prefab);
            aInstance.transform.SetParent(aQuestPanel.ViewPortTransform);
            aInstance.transform.localScale = Vector3.one;
            aInstance.Init(aInstance.name, aQuestPanel);

            GameUIView.Instance.QuestPanelEventView.AddChildrenUIView(aInstance);

            //remove the pooled suffix
            aInstance.name = "ListItemQuestEvent";

            IPoolable poolableView = aInstance.GetComponent<IPoolable>();
            if (poolableView == null)
            {
                Debug.LogError("ListItemQuestEvent does not have an IPoolable component");
                return null;
            }

            return poolableView;
        }
    }
}

/*
 * Base for panels that an outer view snaps between; it tracks whether this panel is the focused
 * one. It listens for the PanelSnapStart and PanelSnapEnd events, each carrying a panel index. A
 * snap start for this panel's index unfocuses and disables it, and a snap end for it focuses and
 * enables it. Panel 0 starts focused and all others start unfocused.
 */
using JetBrains.Annotations;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class RootPanelView : BaseUIView
    {
        #region Member Variables
        /// <summary>
        /// Compared with the index carried by the snap events; index 0 marks the panel focused at
        /// start.
        /// </summary>
        [SerializeField]
        private int panelIndex;
        #endregion
        
        #region Properties
        public bool Focused { get; private set; }
        #endregion
        
        protected override void Awake()
        {
            base.Awake();
            
            EventManager.On("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
            EventManager.On("OutpostView.PanelSnapEnd", OnOutpostViewPanelSnapEnd);

            // Past the aspect ratio threshold, the parent's LayoutElement gets the high-aspect
            // reference width; with no parent or no LayoutElement, nothing changes.
            if (UIManager.IsOverAspectRatioThreshold)
            {
                if (transform.parent != null)
                {
                    var layoutElement = transform.parent.GetComponent<LayoutElement>();
                    if (layoutElement != null)
                    {
                        layoutElement.preferredWidth = UIManager.HighAspectRatioReferenceWidth;
                    }
                }
            }
        }

        protected override void LateAwake()
        {
            base.LateAwake();
            if (panelIndex == 0)
            {
                Focused = true;
            }
        }

        private void OnOutpostViewPanelSnapStart(object source, object data0, object data1)
        {
            // data0 must be a boxed int, or the cast throws. The Focused check keeps OnFocusOut
            // from running twice for the same panel.
            int panelIndex = (int)data0;

            if (panelIndex != this.panelIndex)
            {
                return;
            }

            if (!Focused)
            {
                return;
            }

            Focused = false;
            OnFocusOut();
        }

        private void OnOutpostViewPanelSnapEnd(object source, object data0, object data1)
        {
            // Same index and cast rule as the snap start; the Focused check keeps OnFocusIn from
            // repeating.
            int panelIndex = (int) data0;

            if (panelIndex != this.panelIndex) 
                return;
            
            if (Focused) 
                return;
            
            Focused = true;
            OnFocusIn();
        }

        /// <summary>
        /// Called after OutpostView.PanelSnapEnd and set Focused = true
        /// </summary>
        protected virtual void OnFocusIn()
        {
            // An override that skips the base call leaves the panel disabled after it regains
            // focus.
            Enable(true);
        }

        /// <summary>
        /// Called after OutpostView.PanelSnapStart and set Focused = false
        /// </summary>
        protected virtual void OnFocusOut()
        {
            Disable(true);
        }

        /// <summary>
        /// Removes both handlers registered in Awake.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            EventManager.Unregister("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
            EventManager.Unregister("OutpostView.PanelSnapEnd", OnOutpostViewPanelSnapEnd);
        }
    }
}

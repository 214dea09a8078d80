/*
 * Raises an event for each UI click on this object. The event carries the pointer data and the
 * press position converted into this object's RectTransform local space.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Outpost.Game.View.UI
{
    public class UIPointerClickHandler :  MonoBehaviour, IPointerClickHandler
    {
        private RectTransform rectTransform;
        
        public delegate void PointerClickEventHandler(PointerEventData pointerEventData, Vector2 localAnchoredPosition);
        public event PointerClickEventHandler PointerDown;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }
        
        public void OnPointerClick(PointerEventData pointerEventData)
        {
            // This uses the press position, not the release position. The local z value is dropped
            // when the Vector2 is built.
            var clickPositionLocal = rectTransform.InverseTransformPoint(pointerEventData.pressPosition);
            
            if (PointerDown != null)
                PointerDown(pointerEventData, new Vector2(clickPositionLocal.x, clickPositionLocal.y));
        }
    }
}

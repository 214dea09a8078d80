/*
 * Provides UI helpers: a raycast test for whether a screen position hits any UI object, a sprite
 * builder for Images, and a search for a GameObject's nearest canvas ancestor. The raycast state
 * is kept in static fields and reused between calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Parzival.UI
{
    public static class UIUtils
    {
        /// <summary>
        /// This static list and the pointer data are reused across calls to avoid new allocations.
        /// </summary>
        static List<RaycastResult> raycastResult = new List<RaycastResult>();
        
        private static EventSystem eventSystem;
        private static PointerEventData pointerEventData;
        
        /// <summary>
        /// The pointer data is rebuilt only when EventSystem.current changes. The ignored object
        /// counts as a miss only if it is the sole hit: a hit list of [ignored] gives false, and
        /// [ignored, other] gives true.
        /// </summary>
        public static bool IsPointerOverUIObject(Vector2 screenPosition, GameObject ignoreGameObject = null)
        {
            if (EventSystem.current != eventSystem)
            {
                eventSystem = EventSystem.current;
                pointerEventData = new PointerEventData(eventSystem);
            }
            
            pointerEventData.position = screenPosition;
            raycastResult.Clear();

            EventSystem.current.RaycastAll(pointerEventData, raycastResult);

            if (ignoreGameObject != null && raycastResult.Count == 1)
            {
                if (raycastResult[0].gameObject == ignoreGameObject)
                {
                    return false;
                }
            }
            return raycastResult.Count > 0;
        }

        public static void SetSpriteImage(Image image, Texture2D texture, bool preserveAspect = true)
        {
            // The sprite spans the whole texture with its pivot at the bottom-left. A new sprite
            // is created on every call.
            image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            image.preserveAspect = preserveAspect;
        }
        
        /// <summary>
        /// Gets the UI element gameobject parent game object's canvas.
        /// </summary>
        /// <returns>The UI element gameobject parent game object's canvas.</returns>
        /// <param name="go">Go.</param>
        public static GameObject GetParentCanvasGameObject(this GameObject go)
        {
            // The search starts at the parent, so the object's own Canvas is skipped. An ancestor
            // with a Canvas must exist, otherwise parent ends as null.
            Transform parent = go.transform.parent;
            while (parent != null && parent.GetComponent<Canvas>() == null)
            {
                parent = parent.parent;
            }

            return parent.gameObject;
        }
    }
}

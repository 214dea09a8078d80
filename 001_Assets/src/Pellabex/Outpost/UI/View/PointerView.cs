/*
 * Places a pointer marker over a UI or world target and loops a GoKit tween on it. The two public
 * position-based Init overloads compute an anchored position from a target plus an offset. They
 * then hand off to the private Init, which either pulses the scale for a tap or slides the pointer
 * from a shifted start back to that position. The third overload instead loops a world-space move
 * between two points. Each path keeps its tween in one field, which InternalDispose destroys.
 */
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class PointerView : BaseUIView
    {
        private static readonly Vector3 TapScale = new Vector3(1.2f, 1.2f, 1f);

        private GoTween tween;

        public void Init(string id, BaseUIView parent, RectTransform origin, bool tap, float offsetX, float offsetY,
            float originX = 0f, float originY = 0f)
        {
            base.Init(id, parent);

            var originGameObject = origin.gameObject;
            
            var canvas = originGameObject.GetComponent<Canvas>();

            GameObject rootCanvasGameObject;
            
            // An origin without its own Canvas is resolved through its parent canvas, and that
            // canvas's renderMode then decides how the point is measured.
            if (canvas == null)
            {
                rootCanvasGameObject = originGameObject.GetParentCanvasGameObject();
                canvas = rootCanvasGameObject.GetComponent<Canvas>();
            }
            else
            {
                rootCanvasGameObject = canvas.gameObject;
            }
            
            Bounds bounds;
            Vector2 localPoint;

            // Screen-space canvases take the centre of the origin's bounds in the root canvas's
            // local space. Any other mode projects the origin through the canvas camera to screen
            // and then into the pointer's parent, which must carry a RectTransform.
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(rootCanvasGameObject.transform, originGameObject.transform);
                localPoint = bounds.center;
            }
            else
            {
                var screenPosition = canvas.worldCamera.WorldToScreenPoint(originGameObject.transform.position);
                var targetParentRt = rectTransform.parent.GetComponent<RectTransform>();

                RectTransformUtility.ScreenPointToLocalPointInRectangle(targetParentRt, screenPosition, null, out localPoint);
            }
            
            rectTransform.anchoredPosition = new Vector2(localPoint.x, localPoint.y) + new Vector2(offsetX, offsetY);

            Init(id, parent, tap, originX, originY);
        }

        public void Init(string id, BaseUIView parent, Transform origin, bool tap, float offsetX, float offsetY, float originX, float originY)
        {
            // Copies the transform's world x and y straight into anchoredPosition, with no canvas
            // conversion, then adds the offset.
            rectTransform.anchoredPosition = new Vector2(origin.position.x, origin.position.y) + new Vector2(offsetX, offsetY);

            Init(id, parent, tap, originX, originY);
        }

        public void Init(string id, BaseUIView parent, Vector3 fromPosition, Vector3 toPosition, float duration)
        {
            base.Init(id, parent);

            transform.position = fromPosition;

            // Repeats without end (-1 iterations), jumping back to fromPosition each cycle, and
            // runs independent of time scale.
            tween = Go.to(transform, duration, new GoTweenConfig()
                .vector3Prop("position", toPosition)
                .setIterations(-1, GoLoopType.RestartFromBeginning)
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .setEaseType(GoEaseType.CubicIn));
        }

        private void Init(string id, BaseUIView parent, bool tap, float originX, float originY)
        {
            base.Init(id, parent);

            if (tap)
            {
                tween = Go.to(rectTransform, 1f, new GoTweenConfig()
                    .vector3Prop("localScale", TapScale)
                    .setIterations(-1, GoLoopType.PingPong)
                    .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
            }
            else
            {
                // The current position is the tween's end point: the pointer is pushed by
                // (originX, originY) and ping-pongs back. For example, anchored (100, 50) with
                // origin (0, 40) swings between (100, 90) and (100, 50) each second.
                var epiloguePosition = rectTransform.anchoredPosition;

                rectTransform.anchoredPosition += new Vector2(originX, originY);

                tween = Go.to(rectTransform, 1f, new GoTweenConfig()
                    .vector2Prop("anchoredPosition", epiloguePosition)
                    .setIterations(-1, GoLoopType.PingPong)
                    .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
            }
        }

        public override void InternalDispose()
        {
            base.InternalDispose();

            // Destroying the tween stops it from driving this transform after disposal, and
            // clearing the field makes a second dispose a no-op.
            if (tween != null)
            {
                tween.destroy();
                tween = null;
            }
        }
    }
}

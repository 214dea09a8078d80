/*
 * Shows the arena map as a small zoomed window that follows the camera and as a full-size big map,
 * and switches between them on pointer clicks and the close button. Init caches the map size (with
 * a border on every side) and texture ratios, then starts two coroutines that wait for layout
 * before reading rect sizes; camera updates are ignored until both have finished.
 * UpdateCameraPosition moves the big-map marker and shifts the small map's texture window,
 * clamping it at the map edges and moving the marker by the overflow. StartStormAnimation runs a
 * tween flow that shrinks and moves the storm after a warning delay. Its update callbacks redraw
 * only the visible map, throttled by animationFrameDivider.
 */
using System.Collections;
using Pellabex.Outpost.Levels.Data;
using Pellabex.Outpost.Graphics;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
    public class MinimapView : BaseUIView
    {
        [SerializeField] private GameObject bigMapGameObject;
        [SerializeField] private GameObject smallMapGameObject;
        [SerializeField] private UIPointerClickHandler bigMapUIPointerClickHandler;
        [SerializeField] private UIPointerClickHandler smallMapUiPointerClickHandler;
        [SerializeField] private Button bigMapCloseButton;
        [SerializeField] private Image bigMapImage;
        [SerializeField] private Image smallMapImage;
        [SerializeField] private RectTransform bigMapRectTransform;
        [SerializeField] private RectTransform smallMapRectTransform;
        [SerializeField] private RectTransform bigMapPositionRectTransform;
        [SerializeField] private RectTransform smallMapPositionRectTransform;
        [SerializeField] private StormView bigStormView;
        [SerializeField] private StormView smallStormView;

        /// <summary>
        /// Fraction of the texture width visible in the small map; the visible height fraction is
        /// this times the texture aspect ratio. With 0.5 and a square texture, half of each axis is
        /// shown.
        /// </summary>
        [SerializeField] private float smallMapZoom = 0.5f;
        /// <summary>
        /// Throttled updates run only when their counter is a multiple of this, so 2 applies every
        /// second call; it must be at least 1 because a zero modulus throws.
        /// </summary>
        [SerializeField] private int animationFrameDivider = 2;

        /// <summary>
        /// World units of border added on each side of the map; the minimap texture spans the map
        /// plus this border on both sides.
        /// </summary>
        private const int MapBorderSize = 10;
        /// <summary>
        /// Offset added to world X and Z in every conversion, so world 0 lands 10.5 units into the
        /// bordered texture.
        /// </summary>
        private const float MapBorderSizePlus0_5 = MapBorderSize + 0.5f;

        private MinimapMode mode;

        private Senso.Model.Map map;

        private float smallMapZoomDiv2;

        private uint mapWidth;
        private uint mapHeight;
        /// <summary>
        /// For a 100-unit-wide map this is 120 and the half below is 60; the halves centre the
        /// big-map anchored positions.
        /// </summary>
        private uint mapWidthWithBorder;
        private float mapWidthWithBorderDiv2;
        private uint mapHeightWithBorder;
        private float mapHeightWithBorderDiv2;

        /// <summary>
        /// Texture pixels per world unit over the bordered map, e.g. a 1024-pixel texture over 120
        /// units gives about 8.53.
        /// </summary>
        private float mapTexturePixelsPerUnitX;
        private float mapTexturePixelsPerUnitY;

        /// <summary>
        /// Set by InitBigMap after layout; zero until then.
        /// </summary>
        private float bigMapPixelsPerUnitX;
        private float bigMapPixelsPerUnitY;

        /// <summary>
        /// Set by InitSmallMap; larger than the big-map ratios because the small rect shows only
        /// part of the texture.
        /// </summary>
        private float smallMapPixelsPerUnitX;
        private float smallMapPixelsPerUnitY;

        private Texture2D mapTexture;
        private float mapTextureWidth;
        private float mapTextureHeight;

        private float mapTextureAspectRatio;

        private float smallMapZoomMultMapTextureAspectRatio;
        private float smallMapZoomDiv2MultMapTextureAspectRatio;

        /// <summary>
        /// Convert the clamp overflow from a texture fraction into small-map pixels; each works out
        /// to the bordered map size in units times small-map pixels per unit.
        /// </summary>
        private float kRatioX;
        private float kRatioY;

        /// <summary>
        /// Shift of the camera marker away from the small map's centre when the visible window is
        /// clamped at an edge; it is added to every small-map storm position.
        /// </summary>
        private Vector2 smallMapPositionClampOffset = Vector2.zero;

        /// <summary>
        /// StormRadius and StormPosition need public setters because the tweens write them by these
        /// property names; renaming them breaks the animation.
        /// </summary>
        public float StormRadius { get; set; }
        /// <summary>
        /// Inner radius and position hold the target circle of the current storm animation and are
        /// set only when it starts.
        /// </summary>
        public float StormInnerRadius { get; private set; }
        public Vector2 StormPosition { get; set; }
        public Vector2 StormInnerPosition { get; private set; }

        private GoTween radiusTween;
        private GoTween positionTween;
        private GoTweenFlow stormTween;

        /// <summary>
        /// Set by the init coroutines after their end-of-frame wait; UpdateCameraPosition does
        /// nothing until both are true.
        /// </summary>
        private bool bigMapInitialized;
        private bool smallMapInitialized;

        /// <summary>
        /// Last applied camera position; small-map coordinates are measured from it, and it stays
        /// at its default until the first accepted update.
        /// </summary>
        private Point cameraPosition;

        /// <summary>
        /// Each throttled path has its own counter, so radius, position and camera updates are
        /// skipped independently.
        /// </summary>
        private int stormRadiusAnimationFrameCounter;
        private int stormPositionAnimationFrameCounter;
        private int cameraPositionAnimationFrameCounter;

        private LocationData locationData;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Must run before any other call, because every conversion uses the sizes and ratios
        /// computed here.
        /// </summary>
        public void Init(string id, BaseUIView parent, CMArena cMArena, Senso.Model.Map map)
        {
            base.Init(id, parent);
            this.map = map;

            smallMapZoomDiv2 = smallMapZoom / 2f;

            // Bordered sizes are derived before the texture ratios, which divide by them.
            mapWidth = (uint) this.map.Width;
            mapHeight = (uint) this.map.Height;
            mapWidthWithBorder = mapWidth + 2 * MapBorderSize;
            mapWidthWithBorderDiv2 = (float) mapWidthWithBorder / 2;
            mapHeightWithBorder = mapHeight + 2 * MapBorderSize;
            mapHeightWithBorderDiv2 = (float) mapHeightWithBorder / 2;
            // The texture comes from the bundle named by the arena id, under a path built from the
            // arena's survival scene id.
            mapTexture =
                AssetManager.LoadFromBundleAndPath<Texture2D>(cMArena.Id,
                    $"Assets/Outpost/Levels/{cMArena.SurvivalSceneId}/minimap/mini_map.png");

            mapTextureWidth = mapTexture.width;
            mapTextureHeight = mapTexture.height;
            // Texture width over height, e.g. 2048x1024 gives 2; it scales the small map's
            // vertical window and pixel ratio.
            mapTextureAspectRatio = mapTextureWidth / mapTextureHeight;

            mapTexturePixelsPerUnitX = (float) mapTexture.width / (float) mapWidthWithBorder;
            mapTexturePixelsPerUnitY = (float) mapTexture.height / (float) mapHeightWithBorder;

            smallMapZoomMultMapTextureAspectRatio = smallMapZoom * mapTextureAspectRatio;
            smallMapZoomDiv2MultMapTextureAspectRatio = smallMapZoomDiv2 * mapTextureAspectRatio;

            // Rect sizes are only final after layout, so the pixel ratios are computed in
            // coroutines after an end-of-frame wait.
            CoroutineManager.Instance.StartExternalCoroutine(InitBigMap());
            CoroutineManager.Instance.StartExternalCoroutine(InitSmallMap());

            SetMode(MinimapMode.Small);
        }

        private IEnumerator InitBigMap()
        {
            bigMapUIPointerClickHandler.PointerDown += BigMapUIPointerClickHandlerOnPointerDown;
            UIUtils.SetSpriteImage(bigMapImage, mapTexture, true);

            // Waiting lets sizeDelta reflect the laid-out rect before it is read.
            yield return new WaitForEndOfFrame();

            // The big map shows the whole bordered texture, so a 600-pixel-wide rect over 120
            // units gives 5 pixels per unit.
            bigMapPixelsPerUnitX = (float) bigMapRectTransform.sizeDelta.x / (float) mapWidthWithBorder;
            bigMapPixelsPerUnitY = (float) bigMapRectTransform.sizeDelta.y / (float) mapHeightWithBorder;

            bigMapInitialized = true;
        }

        private IEnumerator InitSmallMap()
        {
            smallMapUiPointerClickHandler.PointerDown += SmallMapUIPointerClickHandlerOnPointerDown;
            UIUtils.SetSpriteImage(smallMapImage, mapTexture, false);

            yield return new WaitForEndOfFrame();

            // The small rect spans only smallMapZoom of the bordered width, e.g. 200 px / 120 /
            // 0.5 ≈ 3.33 px per unit; Y is also divided by the aspect ratio to match the taller
            // vertical window.
            smallMapPixelsPerUnitX =
                smallMapRectTransform.sizeDelta.x / mapWidthWithBorder / smallMapZoom;
            smallMapPixelsPerUnitY = smallMapRectTransform.sizeDelta.y / mapHeightWithBorder / smallMapZoom /
                                     mapTextureAspectRatio;

            kRatioX = mapTextureWidth * smallMapPixelsPerUnitX / mapTexturePixelsPerUnitX;
            kRatioY = mapTextureHeight * smallMapPixelsPerUnitY / mapTexturePixelsPerUnitY;

            smallMapInitialized = true;
        }

        /// <summary>
        /// Enable and Disable switch click input and the close button together with the base view
        /// state.
        /// </summary>
        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);

            bigMapUIPointerClickHandler.enabled = true;
            smallMapUiPointerClickHandler.enabled = true;
            bigMapCloseButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);

            bigMapUIPointerClickHandler.enabled = false;
            smallMapUiPointerClickHandler.enabled = false;
            bigMapCloseButton.interactable = false;
        }

        /// <summary>
        /// Showing always returns to the small map; Hide switches to None, which deactivates both
        /// maps.
        /// </summary>
        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);

            SetMode(MinimapMode.Small);
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);

            SetMode(MinimapMode.None);
        }

        /// <summary>
        /// Same-mode calls return early; entering Big or Small redraws that map's storm, because
        /// tween updates only redraw the map that is visible.
        /// </summary>
        public void SetMode(MinimapMode mode)
        {
            if (this.mode == mode)
            {
                return;
            }

            this.mode = mode;

            switch (this.mode)
            {
                case MinimapMode.None:
                    bigMapGameObject.SetActive(false);
                    smallMapGameObject.SetActive(false);
                    break;
                case MinimapMode.Big:
                    bigMapGameObject.SetActive(true);
                    smallMapGameObject.SetActive(false);

                    UpdateBigStormRadiusAndPosition();
                    break;
                case MinimapMode.Small:
                    bigMapGameObject.SetActive(false);
                    smallMapGameObject.SetActive(true);

                    UpdateSmallStormRadiusAndPosition();
                    break;
            }
        }

        public void UpdateCameraPosition(Point cameraPosition)
        {
            if (!bigMapInitialized || !smallMapInitialized)
            {
                return;
            }

            // Nothing is done if the camera hasn't moved; the throttle counter below only advances
            // on frames where it has moved.
            if (Mathf.Approximately(this.cameraPosition.X, cameraPosition.X) &&
                Mathf.Approximately(this.cameraPosition.Z, cameraPosition.Z))
            {
                return;
            }

            // Throttled positions are not stored, so the next call is still compared with the last
            // applied position.
            cameraPositionAnimationFrameCounter++;
            if (cameraPositionAnimationFrameCounter % animationFrameDivider != 0)
            {
                return;
            }

            this.cameraPosition = cameraPosition;

            var bigMapPosition = WorldPositionToBigMapAnchoredPosition(cameraPosition);

            // The direction indicator points from the camera toward the storm's target circle and
            // uses the inner radius at big-map X scale.
            var bigMapInnerStormPosition =
                WorldPositionToBigMapAnchoredPosition(new Point(StormInnerPosition.x, 0, StormInnerPosition.y));
            bigMapPositionRectTransform.anchoredPosition = bigMapPosition;

            bigStormView.UpdateDirection(bigMapPosition, bigMapInnerStormPosition,
                StormInnerRadius * bigMapPixelsPerUnitX);

            // Converts to texture pixels and then to 0..1 texture fractions.
            var position = WorldPositionToMapTexturePosition(cameraPosition);

            position.x /= mapTextureWidth;
            position.y /= mapTextureHeight;

            // Subtracting half the window turns the camera centre into the window's lower-left
            // corner, e.g. zoom 0.5 with camera at 0.7 gives 0.45.
            position.x -= smallMapZoomDiv2;
            position.y -= smallMapZoomDiv2MultMapTextureAspectRatio;

            var offset = Vector2.zero;

            // Clamping keeps the window inside the texture. A corner of -0.15 becomes 0 with an
            // offset of -0.15; above 1 - zoom the excess becomes a positive offset.
            if (position.x < 0.0f)
            {
                offset.x = position.x;
                position.x = 0.0f;
            }
            else if (position.x > 1 - smallMapZoom)
            {
                offset.x = position.x - 1 + smallMapZoom;
                position.x = 1 - smallMapZoom;
            }

            if (position.y < 0.0f)
            {
                offset.y = position.y;
                position.y = 0.0f;
            }
            else if (position.y > 1 - smallMapZoom * mapTextureAspectRatio)
            {
                offset.y = position.y - 1 + smallMapZoom * mapTextureAspectRatio;
                position.y = 1 - smallMapZoom * mapTextureAspectRatio;
            }

            // The overflow moves the marker instead of the texture. For example, -0.15 × 120 units
            // × 3.33 px ≈ -60 px off centre.
            smallMapPositionClampOffset.x = offset.x * kRatioX;
            smallMapPositionClampOffset.y = offset.y * kRatioY;

            smallMapPositionRectTransform.anchoredPosition = smallMapPositionClampOffset;

            // Window size goes in as scale and the clamped corner as offset, so the material
            // samples only the visible part of the texture.
            smallMapImage.material.SetVector(ShaderProperties.ScaleOffset,
                new Vector4(smallMapZoom, smallMapZoomMultMapTextureAspectRatio, position.x,
                    position.y));

            // Small-map storm positions are relative to the camera, so they are redrawn whenever
            // the camera is applied.
            UpdateSmallStormPosition();
            UpdateSmallStormRadius();
            UpdateSmallStormInnerPosition();
        }

        /// <summary>
        /// Nulling each reference after destroying it lets this run repeatedly, from disposal,
        /// callbacks or a new animation.
        /// </summary>
        private void DestroyTweens()
        {
            if (stormTween != null)
            {
                stormTween.destroy();
                stormTween = null;
            }

            if (radiusTween != null)
            {
                radiusTween.destroy();
                radiusTween = null;
            }

            if (positionTween != null)
            {
                positionTween.destroy();
                positionTween = null;
            }
        }

        /// <summary>
        /// Any running animation is destroyed first. Start and end values are assigned before the
        /// tweens are built, so the tweens animate from the start values toward the end values.
        /// </summary>
        public void StartStormAnimation(float warningTime, float duration, Point startPosition, float startRadius,
            Point endPosition, float endRadius)
        {
            DestroyTweens();

            StormRadius = startRadius;
            StormInnerRadius = endRadius;

            StormPosition = new Vector2(startPosition.X, startPosition.Z);
            StormInnerPosition = new Vector2(endPosition.X, endPosition.Z);

            stormTween = new GoTweenFlow();

            // Both tweens run for duration and are inserted at warningTime, so the storm stays
            // still during the warning period.
            radiusTween = Go.to(this, duration, new GoTweenConfig()
                .floatProp("StormRadius",
                    endRadius));
            positionTween = Go.to(this, duration, new GoTweenConfig()
                .vector2Prop("StormPosition",
                    new Vector2(endPosition.X, endPosition.Z)));

            // Only the radius tween has a begin handler, so the outer ring appears when shrinking
            // actually starts. The inner circle and direction are shown right away below.
            radiusTween.setOnBeginHandler(OnStormRadiusTweenBegin);
            radiusTween.setOnUpdateHandler(OnStormRadiusTweenUpdate);
            positionTween.setOnUpdateHandler(OnStormPositionTweenUpdate);

            stormTween.insert(warningTime, radiusTween);
            stormTween.insert(warningTime, positionTween);

            stormTween.setOnCompleteHandler(OnStormTweenComplete);
            stormTween.play();

            bigStormView.ShowInner();
            bigStormView.ShowDirection();

            smallStormView.ShowInner();
            smallStormView.ShowDirection();

            // The inner circle doesn't change during the animation, so its size is set once here,
            // per axis for each map.
            bigStormView.UpdateInnerRadius(endRadius * bigMapPixelsPerUnitX, endRadius * bigMapPixelsPerUnitY);
            smallStormView.UpdateInnerRadius(endRadius * smallMapPixelsPerUnitX, endRadius * smallMapPixelsPerUnitY);

            // The small map's inner position goes through UpdateSmallStormInnerPosition so the
            // clamp offset is included.
            bigStormView.UpdateInnerPosition(
                WorldPositionToBigMapAnchoredPosition(new Point(StormInnerPosition.x, 0,
                    StormInnerPosition.y)));

            UpdateSmallStormInnerPosition();
            UpdateBigStormPosition();
            UpdateSmallStormPosition();
        }

        private void OnStormRadiusTweenBegin(AbstractGoTween tween)
        {
            bigStormView.ShowOuter();
            smallStormView.ShowOuter();
        }

        /// <summary>
        /// The tween can outlive the view; after disposal the tweens are destroyed and nothing is
        /// drawn.
        /// </summary>
        private void OnStormRadiusTweenUpdate(AbstractGoTween tween)
        {
            if (Disposed)
            {
                DestroyTweens();

                return;
            }

            stormRadiusAnimationFrameCounter++;
            if (stormRadiusAnimationFrameCounter % animationFrameDivider != 0)
            {
                return;
            }

            // In None mode nothing is drawn. The hidden map is refreshed by SetMode when it
            // becomes visible.
            switch (mode)
            {
                case MinimapMode.Big:
                    UpdateBigStormRadius();
                    break;
                case MinimapMode.Small:
                    UpdateSmallStormRadius();
                    break;
            }
        }

        private void OnStormPositionTweenUpdate(AbstractGoTween tween)
        {
            if (Disposed)
            {
                DestroyTweens();

                return;
            }

            stormPositionAnimationFrameCounter++;
            if (stormPositionAnimationFrameCounter % animationFrameDivider != 0)
            {
                return;
            }

            switch (mode)
            {
                case MinimapMode.Big:
                    UpdateBigStormPosition();
                    break;
                case MinimapMode.Small:
                    UpdateSmallStormPosition();
                    break;
            }
        }

        /// <summary>
        /// The completed flow is destroyed, and both maps are redrawn with the final values, since
        /// throttling may have skipped the last updates.
        /// </summary>
        private void OnStormTweenComplete(AbstractGoTween tween)
        {
            tween.destroy();

            UpdateBigStormRadiusAndPosition();

            UpdateSmallStormRadiusAndPosition();
        }

        /// <summary>
        /// Radius is scaled per axis, so the circle is drawn as an ellipse when the X and Y pixel
        /// ratios differ.
        /// </summary>
        private void UpdateBigStormRadius()
        {
            bigStormView.UpdateRadius(StormRadius * bigMapPixelsPerUnitX, StormRadius * bigMapPixelsPerUnitY);
        }

        private void UpdateSmallStormRadius()
        {
            smallStormView.UpdateRadius(StormRadius * smallMapPixelsPerUnitX, StormRadius * smallMapPixelsPerUnitY);
        }

        /// <summary>
        /// The storm centre is drawn at the animated position, while the direction runs from the
        /// camera to the target circle.
        /// </summary>
        private void UpdateBigStormPosition()
        {
            var cameraAnchoredPosition = WorldPositionToBigMapAnchoredPosition(cameraPosition);
            var stormAnchoredPosition =
                WorldPositionToBigMapAnchoredPosition(new Point(StormPosition.x, 0, StormPosition.y));
            var stormInnerAnchoredPosition =
                WorldPositionToBigMapAnchoredPosition(new Point(StormInnerPosition.x, 0, StormInnerPosition.y));

            bigStormView.UpdatePosition(stormAnchoredPosition);
            bigStormView.UpdateDirection(cameraAnchoredPosition, stormInnerAnchoredPosition,
                StormInnerRadius * bigMapPixelsPerUnitX);
        }

        /// <summary>
        /// Every small-map point is measured from the camera and then shifted by the clamp offset,
        /// so it lines up with the clamped texture window.
        /// </summary>
        private void UpdateSmallStormPosition()
        {
            var cameraAnchoredPosition = WorldPositionToSmallMapAnchoredPosition(cameraPosition) +
                                         smallMapPositionClampOffset;
            var stormAnchoredPosition =
                WorldPositionToSmallMapAnchoredPosition(new Point(StormPosition.x, 0, StormPosition.y)) +
                smallMapPositionClampOffset;
            var stormInnerAnchoredPosition =
                WorldPositionToSmallMapAnchoredPosition(new Point(StormInnerPosition.x, 0, StormInnerPosition.y)) +
                smallMapPositionClampOffset;

            smallStormView.UpdatePosition(stormAnchoredPosition);
            smallStormView.UpdateDirection(cameraAnchoredPosition, stormInnerAnchoredPosition,
                StormInnerRadius * smallMapPixelsPerUnitX);
        }

        private void UpdateSmallStormInnerPosition()
        {
            smallStormView.UpdateInnerPosition(
                WorldPositionToSmallMapAnchoredPosition(new Point(StormInnerPosition.x, 0,
                    StormInnerPosition.y)) + smallMapPositionClampOffset);
        }
        
        private void UpdateBigStormRadiusAndPosition()
        {
            UpdateBigStormRadius();
            UpdateBigStormPosition();
        }

        private void UpdateSmallStormRadiusAndPosition()
        {
            UpdateSmallStormRadius();
            UpdateSmallStormPosition();
        }

        /// <summary>
        /// Clicking the small map opens the big map, and clicking the big map returns to the small
        /// one.
        /// </summary>
        private void SmallMapUIPointerClickHandlerOnPointerDown(PointerEventData pointerEventData,
            Vector2 localAnchoredPosition)
        {
            SetMode(MinimapMode.Big);
        }

        private void BigMapUIPointerClickHandlerOnPointerDown(PointerEventData pointerEventData,
            Vector2 localAnchoredPosition)
        {
            SetMode(MinimapMode.Small);
        }
        
        /// <summary>
        /// Removes the handlers added by the init coroutines and stops any storm animation.
        /// </summary>
        public override void InternalDispose()
        {
            base.InternalDispose();

            bigMapUIPointerClickHandler.PointerDown -= BigMapUIPointerClickHandlerOnPointerDown;
            smallMapUiPointerClickHandler.PointerDown -= SmallMapUIPointerClickHandlerOnPointerDown;

            DestroyTweens();
        }

        /// <summary>
        /// Example: world X 0 with 8.53 px per unit gives (0 + 10.5) × 8.53 ≈ 89.6 px.
        /// </summary>
        private Vector2 WorldPositionToMapTexturePosition(Point worldPosition)
        {
            var x = (worldPosition.X + MapBorderSizePlus0_5) * mapTexturePixelsPerUnitX;
            var y = (worldPosition.Z + MapBorderSizePlus0_5) * mapTexturePixelsPerUnitY;

            return new Vector2(x, y);
        }

        /// <summary>
        /// Positions are relative to the big map's centre. With a bordered width of 120, world X
        /// 49.5 gives (-60 + 49.5 + 10.5) × ppu = 0, the centre.
        /// </summary>
        private Vector2 WorldPositionToBigMapAnchoredPosition(Point worldPosition)
        {
            var x = (-mapWidthWithBorderDiv2 + worldPosition.X + MapBorderSizePlus0_5) * bigMapPixelsPerUnitX;
            var y = (-mapHeightWithBorderDiv2 + worldPosition.Z + MapBorderSizePlus0_5) * bigMapPixelsPerUnitY;

            return new Vector2(x, y);
        }

        /// <summary>
        /// Measured from the last applied camera position, which itself maps to (0, 0).
        /// </summary>
        private Vector2 WorldPositionToSmallMapAnchoredPosition(Point worldPosition)
        {
            var x = (worldPosition.X - cameraPosition.X) * (smallMapPixelsPerUnitX);
            var y = (worldPosition.Z - cameraPosition.Z) * (smallMapPixelsPerUnitY);

            return new Vector2(x, y);
        }

        [UsedImplicitly]
        public void BigMapCloseButtonClick()
        {
            // Clicks are ignored while the view is inactive.
            if (!Active)
            {
                return;
            }

            SetMode(MinimapMode.Small);
        }
    }
}

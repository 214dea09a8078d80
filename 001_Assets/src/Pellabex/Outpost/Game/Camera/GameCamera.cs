/*
 * Drives a perspective camera that sits at a set pitch and distance from a ground point, which
 * either follows a Transform or is a free TargetPosition. Each LateUpdate first copies the
 * followed position. UpdatePosition then softly clamps that point inside clampArea, eases zoom,
 * offset, FOV and pitch toward their targets, places and aims the camera, and runs the active
 * child CameraModifier components. CalculateVisibleTileArea then projects the viewport corners
 * onto the y=0 plane to publish the visible tile rectangle. clampArea stays an empty rect until
 * UpdateSettings receives the tile map. A separate listener object tracks TargetPosition and is
 * swapped with the default audio listener on enable and disable.
 */
using System.Collections;
using System.Collections.Generic;
using Pellabex.Outpost.Audio;
using Pellabex.Outpost.Levels;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.UI;
using UnityEngine;

namespace Pellabex.Outpost.Game.Camera
{
	public class GameCamera : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so the camera awakened last is the one that IsWorldPositionVisible and
		/// other callers see.
		/// </summary>
		public static GameCamera Instance;

		private GameCameraMode mode;

		public UnityEngine.Camera UnityCamera { get; private set; }

		/// <summary>
		/// This is the lerp fraction, scaled by frame time; at 1 the camera jumps straight to its
		/// computed position.
		/// </summary>
		[Range(0f, 1f)][SerializeField] private float positionDamping = 1.0f;
		[Range(0f, 1f)][SerializeField] private float lookAtDamping = 1.0f;
		[Range(0f, 1f)][SerializeField] private float fovDamping = 1.0f;
		[Range(0f, 1f)][SerializeField] private float thetaDamping = 1.0f;
		[Range(1f, 180f)][SerializeField] private float fov = 15.2f;
		/// <summary>
		/// Pitch in degrees, and the camera sits at (0, cos theta, sin theta) times distance from
		/// the target. The defaults put it about 66 units up and 43 back along z.
		/// </summary>
		[Range(-90f, 90f)][SerializeField] private float theta = -32.86f;
		[Range(0f, 100f)][SerializeField] private float distance = 79.12f;
		/// <summary>
		/// UpdateSettings uses these as margins from the map edges: x left, z right, w bottom (low
		/// z) and y top (high z).
		/// </summary>
		[SerializeField] private Vector4 border = new Vector4(5f, 10f, 5f, 8f);
		/// <summary>
		/// Width of the band inside clampArea where the soft clamp starts pulling TargetPosition
		/// back.
		/// </summary>
		[SerializeField] private float clampDampingRange = 1.0f;

		[Range(0f, 1f)][SerializeField] private float zoomInDamping = 0.1f;
		[Range(0f, 1f)][SerializeField] private float zoomOutDamping = 0.05f;

		private RuntimeTileManager runtimeTileManager;
		private Rect clampArea;
		private Vector3 targetLookAtPosition = Vector3.zero;
		private CameraModifier[] modifiers;
		private GameObject audioListenerObject;

		public Vector3 TargetPosition;
		public Rect VisibleTileArea;
		public Vector3 VisibleTileAreaPosition;

		/// <summary>
		/// Captured in Awake after the widescreen override; the Clear methods reset the targets to
		/// these values.
		/// </summary>
		private float baseDistance;
		private float targetDistance;
		private ShakeModifier shakeModifier;
		/// <summary>
		/// Set by Zoom; actualOffset eases toward it and shifts both the camera and the look-at
		/// point.
		/// </summary>
		private Vector3 targetOffset = Vector3.zero;
		private Vector3 actualOffset = Vector3.zero;
		private Vector3 zoomSmoothDamp2;
		private float zoomSmoothDamp1;
		private bool isZooming;

		private float baseTheta;
		private float baseFov;
		private float targetFov;
		private float targetTheta;

		/// <summary>
		/// TargetPosition can end at most K/2 = 0.05 units past a clamp limit.
		/// </summary>
		private const float K = 0.1f;

		public bool HasTarget => TargetTransform != null;
		public Transform TargetTransform { get; private set; }
		public Vector3 MinimapPosition => HasTarget ? TargetTransform.position : TargetPosition;

		private void Awake()
		{
			Instance = this;

			// adjust the camera settings for widescreen
			if (UIManager.IsOverAspectRatioThreshold)
			{
				// Set before the base values are captured, so later resets keep the widescreen
				// distance.
				distance = 23f;
			}

			baseDistance = distance;
			baseFov = fov;
			baseTheta = theta;

			targetDistance = distance;
			targetFov = fov;
			targetTheta = theta;

			VisibleTileArea = new Rect();

			// Parented to the scene root so it follows TargetPosition rather than the camera, and
			// stays inactive until ActivateAudioListener.
			audioListenerObject = new GameObject("Audio Listener Target");
			audioListenerObject.AddComponent<AudioListener>();
			audioListenerObject.SetActive(false);
			audioListenerObject.transform.SetParent(transform.root);

			TargetPosition = new Vector3(0, 5, 0);
			targetLookAtPosition = Vector3.zero;
		}

		private void Start()
		{
			GetCamera();

			// This includes ShakeModifier, so its UpdateAll runs from the loop in UpdatePosition
			// while it is Active.
			modifiers = GetComponentsInChildren<CameraModifier>();

			shakeModifier = GetComponentInChildren<ShakeModifier>();
			shakeModifier.Enable(UnityCamera);
		}

		private void OnDestroy()
		{
			Destroy(audioListenerObject);
			OutpostAudioManager.EnableDefaultAudioListener();
		}

		private void LateUpdate()
		{
			// LateUpdate runs after every Update, so the followed transform has already moved this
			// frame.
			if (mode == GameCameraMode.Target && TargetTransform != null)
			{
				TargetPosition = TargetTransform.position;
			}

			UpdatePosition();
			CalculateVisibleTileArea();
		}

		private void OnEnable()
		{
			GetCamera();
			if (UnityCamera.enabled) { ActivateAudioListener(); }
		}

		private void OnDisable()
		{
			if (UnityCamera.enabled) { DeactivateAudioListener(); }
		}

		public void Disable()
		{
			DeactivateAudioListener();
			UnityCamera.enabled = false;
		}

		public void Enable()
		{
			ActivateAudioListener();
			UnityCamera.enabled = true;
		}

		public void SetTarget(Transform target, bool snap, float delay)
		{
			if (delay <= 0f)
			{
				SetTarget(target, snap);
				return;
			}
			
			StartCoroutine(DelayTarget(delay, target, snap));
		}

		public void SetTarget(Transform target, bool snap = false)
		{
			TargetTransform = target;
			// Snapping runs UpdatePosition without damping, so the camera and look-at point jump
			// at once and the soft clamp is skipped for that call.
			if (snap)
			{
				TargetPosition = TargetTransform.position;
				UpdatePosition(false);
			}
			mode = GameCameraMode.Target;
		}

		public void ClearTarget()
		{
			TargetTransform = null;
			mode = GameCameraMode.Free;
			// Leaving target mode also drops any zoom, pitch and FOV changes.
			ClearZoomAngleAndFovModifiers();
		}

		public bool IsTarget(Transform target)
		{
			return HasTarget && mode == GameCameraMode.Target && TargetTransform == target;
		}

		private IEnumerator DelayTarget(float delay, Transform target, bool snap)
		{
			yield return new WaitForSeconds(delay);
			SetTarget(target, snap);
		}

		public void UpdateTargetPosition(Vector3 targetPosition)
		{
			TargetPosition = targetPosition;
		}

		public void UpdatePosition(bool applyDamping = true)
		{
			// Past a limit set clampDampingRange inside clampArea, the point is pulled back near
			// that limit. With xMin 5 and range 1 the limit is 6, so x 5.5 gives a delta of 0.5
			// and ends at 6 - 0.0375 = 5.9625.
			if (applyDamping)
			{
				//left
				var limit = clampArea.xMin + clampDampingRange;
				if (TargetPosition.x < limit)
				{
					var xDelta = limit - TargetPosition.x;
					TargetPosition.x = DampingSubtractive(xDelta, limit);
				}
				//right
				limit = clampArea.xMax - clampDampingRange;
				if (TargetPosition.x > limit)
				{
					var xDelta = TargetPosition.x - limit;
					TargetPosition.x = DampingAdditive(xDelta, limit);
				}
				//bottom
				limit = clampArea.yMin + clampDampingRange;
				if (TargetPosition.z < limit)
				{
					var zDelta = limit - TargetPosition.z;
					TargetPosition.z = DampingSubtractive(zDelta, limit);
				}
				//top
				limit = clampArea.yMax - clampDampingRange;
				if (TargetPosition.z > limit)
				{
					var zDelta = TargetPosition.z - limit;
					TargetPosition.z = DampingAdditive(zDelta, limit);
				}
			}

			UpdateAudioListenerTarget();
			
			// While zooming, SmoothDamp uses zoomOutDamping as its smooth time; otherwise the gap
			// shrinks by zoomInDamping each frame.
			if (isZooming)
			{
				distance = Mathf.SmoothDamp(distance, targetDistance, ref zoomSmoothDamp1, zoomOutDamping);
				actualOffset = Vector3.SmoothDamp(actualOffset, targetOffset, ref zoomSmoothDamp2, zoomOutDamping);
			}
			else
			{
				distance = Mathf.Lerp(distance, targetDistance, zoomInDamping);
				actualOffset = Vector3.Lerp(actualOffset, targetOffset, zoomInDamping);
			}

			fov = Mathf.Lerp(fov, targetFov, fovDamping);
			UnityCamera.fieldOfView = fov;
			
			theta = Mathf.Lerp(theta, targetTheta, thetaDamping);
			var cameraOffsetR = new Vector3(0, Mathf.Cos(theta * Mathf.Deg2Rad) * distance, Mathf.Sin(theta * Mathf.Deg2Rad) * distance);

			var targetCameraPosition = TargetPosition + cameraOffsetR + actualOffset;
			// At targetFrameRate 60, a 1/30 s frame gives 2, doubling the lerp fraction so that
			// movement keeps pace with time.
			var frameMod = Application.targetFrameRate * Time.deltaTime;
			if (applyDamping && positionDamping < 1f)
			{
				transform.position = Vector3.Lerp(transform.position, targetCameraPosition, positionDamping * frameMod);
			}
			else
			{
				transform.position = targetCameraPosition;
			}

			if (applyDamping)
			{
				// The undamped path aims at TargetPosition without actualOffset.
				targetLookAtPosition = Vector3.Lerp(targetLookAtPosition, TargetPosition + actualOffset, lookAtDamping * frameMod);
			}
			else
			{
				targetLookAtPosition = TargetPosition;
			}

			transform.LookAt(targetLookAtPosition);

			for (var i = 0; i < modifiers.Length; i++)
			{
				if (modifiers[i].Active)
				{
					modifiers[i].UpdateAll(TargetPosition);
				}
			}
		}

		public void UpdateSettings(RuntimeTileManager runtimeTileManager)
		{
			var width = runtimeTileManager.Logic.Width;
			var height = runtimeTileManager.Logic.Height;

			// Its y stands for world z. With border (5, 10, 5, 8) and a 64 by 64 map, it spans x 5
			// to 59 and z 8 to 54.
			clampArea = new Rect(border.x, border.w, width - (border.x + border.z), height - (border.y + border.w));

			// A map too small for the margins falls back to its full extent.
			if (clampArea.width < 1f || clampArea.height < 1f)
			{
				clampArea = new Rect(0, 0, width, height);
			}

			if (TargetTransform != null)
			{
				targetLookAtPosition = TargetTransform.position;
			}
			else
			{
				// Without a followed transform, the camera recentres on the map in free mode.
				TargetPosition = new Vector3(width / 2f, 0, height / 2f);
				mode = GameCameraMode.Free;
			}
		}

		public void Shake(float amplitude, float distance = 0, ShakeMode mode = ShakeMode.Auto)
		{
			shakeModifier.Shake(amplitude, distance, mode);
		}

		public void StopShake()
		{
			shakeModifier.Stop();
		}

		/// <summary>
		/// Distance is measured in the ground plane from the centre of the visible tile area, not
		/// from the camera.
		/// </summary>
		public float GroundDistanceToPosition(Vector3 position)
		{
			var a = VisibleTileAreaPosition;
			a.y = 0;
			position.y = 0;
			return Vector3.Distance(a, position);
		}

		public float GroundDistanceToEntity(Senso.Model.Entity entity)
		{
			var a = VisibleTileAreaPosition;
			var b = entity.Collider.Position.ToVector3();
			a.y = 0;
			b.y = 0;
			return Vector3.Distance(a, b);
		}

		private void CalculateVisibleTileArea()
		{
			// Corners are paired by viewport coordinate: (0,0) and (0,1) give xMin, (1,0) and
			// (1,1) give xMax, (0,0) and (1,0) give zMin, and (1,1) and (0,1) give zMax.
			var topRight = UnityCamera.ViewportPointToRay(new Vector3(1, 1));
			var topLeft = UnityCamera.ViewportPointToRay(new Vector3(0, 0));
			var bottomRight = UnityCamera.ViewportPointToRay(new Vector3(1, 0));
			var bottomLeft = UnityCamera.ViewportPointToRay(new Vector3(0, 1));

			var tileGridPlane = new Plane(Vector3.up, Vector3.zero);

			tileGridPlane.Raycast(topLeft, out var topLeftOut);
			tileGridPlane.Raycast(topRight, out var topRightOut);
			tileGridPlane.Raycast(bottomRight, out var bottomRightOut);
			tileGridPlane.Raycast(bottomLeft, out var bottomLeftOut);

			var tl = topLeft.GetPoint(topLeftOut);
			var tr = topRight.GetPoint(topRightOut);
			var br = bottomRight.GetPoint(bottomRightOut);
			var bl = bottomLeft.GetPoint(bottomLeftOut);

			var xMin = Mathf.Min(tl.x, bl.x);
			var xMax = Mathf.Max(br.x, tr.x);
			var zMin = Mathf.Min(tl.z, br.z);
			var zMax = Mathf.Max(tr.z, bl.z);

			// The rect is padded by one unit and snapped outward to whole tiles, so xMin 3.4
			// becomes 2 and xMax 20.2 becomes 22.
			VisibleTileArea.min = new Vector2(Mathf.Floor(xMin - 1), Mathf.Floor(zMin - 1));
			VisibleTileArea.max = new Vector2(Mathf.Ceil(xMax + 1), Mathf.Ceil(zMax + 1));

			VisibleTileAreaPosition = new Vector3(VisibleTileArea.center.x, 0, VisibleTileArea.center.y);
		}

		private void GetCamera()
		{
			if (UnityCamera == null)
			{
				UnityCamera = GetComponentInChildren<UnityEngine.Camera>();
				if (GraphicLevelManager.Instance.CurrentGraphicLevel.depthTexture)
				{
					UnityCamera.depthTextureMode = DepthTextureMode.Depth;
				}
			}
		}

		public void ClearZoom()
		{
			targetDistance = baseDistance;
			targetOffset = Vector3.zero;
			isZooming = false;
		}

		/// <summary>
		/// An angle of 0 degrees puts the offset along +z and 90 puts it along +x, with a length of
		/// range.
		/// </summary>
		public void Zoom(float zoomAmount, float angle, float range)
		{
			targetDistance = baseDistance + zoomAmount;
			if (range > 0)
			{
				var rx = Mathf.Sin(angle * Mathf.Deg2Rad);
				var ry = Mathf.Cos(angle * Mathf.Deg2Rad);
				targetOffset = new Vector3(rx, 0, ry) * range;
			}
			else
			{
				targetOffset = Vector3.zero;
			}

			isZooming = true;
		}

		public void SetAngleModifier(float angleModifier)
		{
			targetTheta = baseTheta + angleModifier;
		}

		private void ClearAngleModifier()
		{
			targetTheta = baseTheta;
		}

		public void SetFovModifier(float fovModifier)
		{
			targetFov = baseFov + fovModifier;
		}

		private void ClearFovModifier()
		{
			targetFov = baseFov;
		}

		public void ClearZoomAngleAndFovModifiers()
		{
			ClearZoom();
			ClearAngleModifier();
			ClearFovModifier();
		}

		private void UpdateAudioListenerTarget()
		{
			if (audioListenerObject == null) { return; }
			audioListenerObject.transform.position = TargetPosition;
		}

		private void DeactivateAudioListener()
		{
			audioListenerObject.SetActive(false);
			OutpostAudioManager.EnableDefaultAudioListener();
		}

		private void ActivateAudioListener()
		{
			OutpostAudioManager.DisableDefaultAudioListener();
			audioListenerObject.SetActive(true);
		}

		/// <summary>
		/// z &gt;= 0 keeps points in front of the camera, and the 0.25 margin counts points up to a
		/// quarter of the screen outside the view.
		/// </summary>
		public static bool IsWorldPositionVisible(Vector3 position)
		{
			if (Instance == null) { return false; }

			var viewportPos = Instance.UnityCamera.WorldToViewportPoint(position);
			return viewportPos.z >= 0f &&
			viewportPos.x >= -0.25f &&
			viewportPos.x <= 1.25f &&
			viewportPos.y >= -0.25f &&
			viewportPos.y <= 1.25f;
		}

		#region CAMERA POSITION DAMPING HELPERS

		/// <summary>
		/// The push t*K*(0.5 + 0.5*(1 - t)) grows from 0 at t = 0 to K/2 at t = 1 and stays there,
		/// so the result lies between b and b + 0.05.
		/// </summary>
		private static float DampingAdditive(float t, float b)
		{
			t = Mathf.Clamp01(t);
			return b + (t * (K * (0.5f + (Mathf.Clamp01(1f - t) * 0.5f))));
		}

		/// <summary>
		/// Mirror of DampingAdditive for the low edges, so the result lies between b - 0.05 and b.
		/// </summary>
		private static float DampingSubtractive(float t, float b)
		{
			t = Mathf.Clamp01(t);
			return b - (t * (K * (0.5f + (Mathf.Clamp01(1f - t) * 0.5f))));
		}

		#endregion
	}
}

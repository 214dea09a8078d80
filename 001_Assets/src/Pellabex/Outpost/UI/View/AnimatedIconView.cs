/*
 * Builds icons on this view's RectTransform and animates each one toward the on-screen centre of a
 * target RectTransform, then destroys it and fires its callback. CreateIconFromSprite assembles a
 * source object (a translucent starburst under a sprite image) and hands it to AddItem, which
 * parents it here, staggers its start position and queues it in the items list. Animate reads that
 * list and returns one GoTweenFlow holding a child flow per item, with starts staggered by
 * ItemTweenOffset. Animate only builds the flow and does not play it. Items stay listed until
 * Clear empties the list and destroys the children.
 */
using System;
using System.Collections.Generic;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
	[RequireComponent(typeof(RectTransform))]
	public class AnimatedIconView : MonoBehaviour
	{
		#region private Finals

		/// <summary>
		/// All times are seconds on the GoTween timeline: each item scales up from StartingScale
		/// over 0.3 s, then from 0.5 s moves and shrinks to ItemTargetScale over 0.7 s, so one item
		/// ends at 1.2 s.
		/// </summary>
		private const float ItemTweenDuration = 0.7f;
		private const float ItemTweenOffset = 0.25f;
		private const float ItemTargetScale = 0.5f;
		private const float PositionOffset = 10f;
		private const float ScaleUpTweenDuration = 0.3f;
		private const float StartingScale = 0f;

		#endregion
		#region Serializables
		[SerializeField]
		private Sprite starburstSprite;

		#endregion

		/// <summary>
		/// Reassigned on every CreateIconFromSprite call and used by Animate for the starburst
		/// scale tween.
		/// </summary>
		private GameObject starburstGo;
		private Camera uiCamera;
		private Camera uiEffectsCamera;
		/// <summary>
		/// Pending animations in insertion order; the index of each item sets both its start offset
		/// in AddItem and its delay in Animate.
		/// </summary>
		private readonly List<Item> items = new List<Item>();

		/// <summary>
		/// Pairs an icon object with the RectTransform it flies to and the callback run when its
		/// flow completes.
		/// </summary>
		private class Item
		{
			public GameObject Source { get; }
			public RectTransform Target { get; }
			public Action OnComplete { get; }

			public Item(GameObject source, RectTransform target, Action onComplete)
			{
				Source = source;
				Target = target;
				OnComplete = onComplete;
			}
		}

		private RectTransform RectTransform
		{
			get { return transform as RectTransform; }
		}

		private void Awake()
		{
			uiCamera = Camera.main;
			uiEffectsCamera = Camera.main;
		}

		public void Clear()
		{
			items.Clear();
			for (int i = 0; i < RectTransform.childCount; i++)
			{
				RectTransform.GetChild(i).SafeDestroy();
			}
		}

		public void CreateIconFromSprite(Sprite sprite, RectTransform target, Action onComplete = null)
		{
			var sourceGo = new GameObject();
			sourceGo.AddComponent<RectTransform>();

			//Create Glow
			starburstGo = new GameObject();
			var glowImage = starburstGo.AddComponent<Image>();
			glowImage.sprite = starburstSprite;
			glowImage.color = new Color(1, 1, 1, 0.5f);
			glowImage.SetNativeSize();
			starburstGo.transform.localPosition = Vector3.zero;
			starburstGo.transform.SetParent(sourceGo.transform);

			//Create icon
			var iconGo = new GameObject();
			iconGo.transform.parent = sourceGo.transform;
			var iconImage = iconGo.AddComponent<Image>();
			iconImage.sprite = sprite;
			iconImage.SetNativeSize();

			AddItem(sourceGo, target, onComplete);
		}

		/// <summary>
		/// The source keeps its local layout because worldPositionStays is false. Each new item is
		/// shifted diagonally by its queue position, so the third item (Count 2) starts at (20,
		/// 20).
		/// </summary>
		public void AddItem(GameObject source, RectTransform target, Action onComplete)
		{
			source.transform.SetParent(transform, false);
			(source.transform as RectTransform).anchoredPosition = new Vector2(items.Count * PositionOffset,
				items.Count * PositionOffset);
			items.Add(new Item(source, target, onComplete));
		}

		/// <summary>
		/// GetWorldCorners fills the corners clockwise from bottom-left, so index 0 is the minimum
		/// corner and index 2 the maximum. With no camera the world corners are taken directly as
		/// screen coordinates. With a camera, both corners are projected and the rect is rebuilt
		/// from them.
		/// </summary>
		public static Rect GetScreenSpaceRect(RectTransform source, Camera camera = null)
		{
			var worldCorners = new Vector3[4];
			source.GetWorldCorners(worldCorners);
			if (camera == null)
			{
				return new Rect(worldCorners[0].x, worldCorners[0].y,
					worldCorners[2].x - worldCorners[0].x, worldCorners[2].y - worldCorners[0].y);
			}

			Vector3 min = camera.WorldToScreenPoint(new Vector2(worldCorners[0].x, worldCorners[0].y));
			Vector3 max = camera.WorldToScreenPoint(new Vector2(worldCorners[2].x, worldCorners[2].y));
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}

		/// <summary>
		/// Each item's centre is converted from screen space into this view's local space, which is
		/// the space its children move in. The child flow starts at i × 0.25 s, so item 2 begins at
		/// 0.5 s and finishes at 1.7 s.
		/// </summary>
		public GoTweenFlow Animate()
		{
			var flow = new GoTweenFlow();

			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i];

				// Target rect
				Rect targetRect = GetScreenSpaceRect(item.Target, uiCamera);
				Vector2 targetCenter = targetRect.center;

				// Calculate center in our canvas position
				Vector2 newPositionOnCanvas;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, targetCenter, uiCamera,
					out newPositionOnCanvas);

				// Target local world position
				Vector3 worldTargetPosition = uiEffectsCamera.ScreenToWorldPoint(targetCenter);
				worldTargetPosition.z = 1f;

				// Rescale
				var itemTransform = item.Source.transform as RectTransform;

				var itemFlow = new GoTweenFlow();
				// When the child flow completes, the callback runs before the source object is
				// destroyed.
				itemFlow.setOnCompleteHandler(t =>
				{
					item.OnComplete?.Invoke();
					Destroy(item.Source);
				});

				// scaleFrom grows the icon from zero to its current scale, and this step runs
				// alone before the movement tweens inserted at 0.5 s.
				itemFlow.insert(0, itemTransform.scaleFrom(ScaleUpTweenDuration, new Vector3(StartingScale, StartingScale, StartingScale)));
				
				// Go to icon position
				var tween = itemTransform.localPositionTo(ItemTweenDuration, newPositionOnCanvas);
				tween.easeType = GoEaseType.QuartIn;
				itemFlow.insert(0.5f, tween);

				// Scale icon
				var scaleTween = itemTransform.scaleTo(ItemTweenDuration, new Vector3(ItemTargetScale, ItemTargetScale, 1f));
				itemFlow.insert(0.5f, scaleTween);

				// Scale starburst
				var starburstScaleTween =
					starburstGo.transform.scaleTo(ItemTweenDuration, new Vector3(ItemTargetScale, ItemTargetScale, 1f));
				itemFlow.insert(0.5f, starburstScaleTween);

				flow.insert(i * ItemTweenOffset, itemFlow);
			}

			return flow;
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}

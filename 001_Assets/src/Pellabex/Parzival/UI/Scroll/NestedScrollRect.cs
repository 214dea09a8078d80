/*
 * A ScrollRect that passes drags along an axis it does not scroll on to its nearest ancestor
 * ScrollRects, so a nested list can still move its parent. Awake collects the ancestors, and
 * OnBeginDrag decides from the first drag delta whether to hand the gesture on. That choice holds
 * for OnDrag and OnEndDrag until the drag ends. The protected interactable flag lets subclasses
 * block all drag handling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Parzival.UI.Scroll
{
	[global::System.Serializable]
	public class NestedScrollRect : ScrollRect
	{
		private List<ScrollRect> parentScrollRects;
		[SerializeField]
		public int maxPropagationLevel = 1;
		private bool propagate;
		protected bool interactable = true;

		protected override void Awake()
		{
			base.Awake();

			parentScrollRects = new List<ScrollRect>();
			var level = 0;
			// Walks up from the parent, skipping transforms without a ScrollRect, and stops once
			// maxPropagationLevel are found; with the default 1 only the nearest ancestor
			// ScrollRect is kept.
			for (Transform t = transform.parent; t != null && level < maxPropagationLevel; t = t.parent)
			{
				var scrollRect = t.GetComponent<ScrollRect>();
				if (scrollRect != null)
				{
					parentScrollRects.Add(scrollRect);
					level++;
				}
			}
		}

		private void PropagateInitializePotentialDrag(PointerEventData eventData)
		{
			for (var i = 0; i < parentScrollRects.Count; ++i)
			{
				parentScrollRects[i].OnInitializePotentialDrag(eventData);
			}
		}

		private void PropagateOnBeginDrag(PointerEventData eventData)
		{
			for (var i = 0; i < parentScrollRects.Count; ++i)
			{
				parentScrollRects[i].OnBeginDrag(eventData);
			}
		}

		private void PropagateOnDrag(PointerEventData eventData)
		{
			for (var i = 0; i < parentScrollRects.Count; ++i)
			{
				parentScrollRects[i].OnDrag(eventData);
			}
		}

		private void PropagateOnEndDrag(PointerEventData eventData)
		{
			for (var i = 0; i < parentScrollRects.Count; ++i)
			{
				parentScrollRects[i].OnEndDrag(eventData);
			}
		}

		public override void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (!interactable) return;
			
			// Parents are primed as well, since whether the drag goes to them is not known until
			// OnBeginDrag.
			PropagateInitializePotentialDrag(eventData);
			base.OnInitializePotentialDrag(eventData);
		}
		
		public override void OnBeginDrag(PointerEventData eventData)
		{
			if (!interactable) return;
			
			// Example: a vertical-only rect dragged with delta (5, 2) propagates; equal x and y
			// magnitudes, or a rect scrolling both axes, keep the drag here.
			if (!horizontal && Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y)) propagate = true;
			else if (!vertical && Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y)) propagate = true;
			else propagate = false;

			if (propagate)
			{
				PropagateOnBeginDrag(eventData);
			}
			else
			{
				base.OnBeginDrag(eventData);
			}
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (!interactable) return;
			
			if (propagate)
			{
				PropagateOnDrag(eventData);
			}
			else
			{
				base.OnDrag(eventData);
			}
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if (!interactable) return;
			
			if (propagate)
			{
				PropagateOnEndDrag(eventData);
			}
			else
			{
				base.OnEndDrag(eventData);
			}

			propagate = false;
		}
	}
}

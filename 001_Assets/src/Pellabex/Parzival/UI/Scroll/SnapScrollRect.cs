/*
 * Snaps a scroll view to evenly spaced item positions when a drag ends, either jumping there or
 * tweening there with Go. A drag records its starting horizontal position. On release, the target
 * is either the nearest step or, past a threshold, the next item in the drag direction.
 * SetItemIndex raises SnapStart for a new target, and SnapEnd with the stored index follows
 * immediately or once the tween completes.
 */
using Pellabex.Parzival.Coroutines;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Parzival.UI.Scroll
{
	[global::System.Serializable]
	public class SnapScrollRect : NestedScrollRect
	{
		public event SnapEventStartHandler SnapStart;
		public event SnapEventEndHandler SnapEnd;
		
		public int ItemIndex
		{
			get { return itemIndex; }
			set { SetItemIndex(value); }
		}
		
		[SerializeField] private bool animate = true;
		[SerializeField] private float snapAnimationTime = 0.5f;
		[SerializeField] private GoEaseType snapAnimationEaseType = GoEaseType.QuadOut;
		[SerializeField][Range(0f, 0.5f)] private float snapThreshold = 0f;
		
		private int axis; // 0 is Horizontal axes, 1 is Vertical axis
		private int itemIndex = 1;
		private int itemCount;
		private float normalizedStep;
		private float dragHorizontalNormalizedPosition;

		protected override void Awake()
		{
			base.Awake();

			if (content == null) return;

			axis = horizontal ? 0 : 1;

			// The item count is fixed at 3, so normalizedStep is 0.5 and the items sit at
			// positions 0, 0.5 and 1.
			itemCount = 3;
			normalizedStep = 1f / (itemCount - 1);
		}

		public override void OnInitializePotentialDrag(PointerEventData eventData)
		{
			base.OnInitializePotentialDrag(eventData);
		}

		public override void OnBeginDrag(PointerEventData eventData)
		{
			if (!interactable) return;
			
			dragHorizontalNormalizedPosition = horizontalNormalizedPosition;
			Go.killAllTweensWithTarget(this);
			
			base.OnBeginDrag(eventData);
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (!interactable) return;
			
			base.OnDrag(eventData);
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if (!interactable) return;
			
			base.OnEndDrag(eventData); // before the snap, which turns interactable off
			
			if (snapThreshold > 0f)
			{
				// Distance travelled since OnBeginDrag. With a threshold of 0.2 and a step of 0.5,
				// a move of more than 0.1 steps one item even where rounding would stay put.
				var absolute = Mathf.Abs(horizontalNormalizedPosition - dragHorizontalNormalizedPosition);
				
				if (absolute > normalizedStep * snapThreshold)
				{
					if (horizontalNormalizedPosition > dragHorizontalNormalizedPosition)
					{
						// The index is clamped to the range 0 to itemCount-1, so a fast drag never
						// targets past either end.
						if (ItemIndex < itemCount -1) SetItemIndex(ItemIndex + 1);
						else SetItemIndex(itemCount - 1);
					}
					else if (ItemIndex > 0) SetItemIndex(ItemIndex - 1);
					else SetItemIndex(0);
				}
				else
				{
					// Below the threshold the view falls back to rounding: position 0.7 divided by
					// 0.5 is 1.4, which gives item 1.
					var itemIndex = Mathf.RoundToInt(horizontalNormalizedPosition / normalizedStep);
					SetItemIndex(itemIndex);
				}
			}
			else
			{
				var itemIndex = Mathf.RoundToInt(horizontalNormalizedPosition / normalizedStep);
				SetItemIndex(itemIndex);
			}
		}

		public void SetItemIndex(int itemIndex)
		{
			if (itemIndex != this.itemIndex) DispatchSnapStartEvent(itemIndex);
			
			var normalizedPosition = itemIndex * normalizedStep;
			if (animate)
			{
				// Interaction stays off until OnSnapAnimationComplete, so drags during the tween
				// are ignored.
				interactable = false;
				Go.killAllTweensWithTarget(this);
				var t = Go.to(this, snapAnimationTime, new GoTweenConfig()
					.floatProp("horizontalNormalizedPosition", normalizedPosition, false)
					.setEaseType(snapAnimationEaseType));
				t.setOnCompleteHandler(OnSnapAnimationComplete);
			}
			else
			{
				SetNormalizedPosition(normalizedPosition, axis);
				if (itemIndex == this.itemIndex) return;
				this.itemIndex = itemIndex;
				DispatchSnapEndEvent();
			}
		}

		private void OnSnapAnimationComplete(AbstractGoTween abstractGoTween)
		{
			interactable = true;
			abstractGoTween.destroy();

			// The index is derived from where the tween actually ended rather than from the
			// requested target.
			var itemIndex = Mathf.RoundToInt(horizontalNormalizedPosition / normalizedStep);
			if (itemIndex == this.itemIndex) return;
			this.itemIndex = itemIndex;
			DispatchSnapEndEvent();
		}

		private void DispatchSnapStartEvent(int newItemIndex)
		{
			var callback = SnapStart;
			if (callback == null) return;
			// Handlers receive the current index and then the target index.
			callback(itemIndex, newItemIndex);
		}

		private void DispatchSnapEndEvent()
		{
			var callback = SnapEnd;
			if (callback == null) return;
			callback(itemIndex);
		}
	}
}

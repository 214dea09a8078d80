/*
 * Shows a hint panel with an image and one or more text messages, sliding it in from just outside
 * a chosen screen edge or corner to a resting spot near that edge. Init works out the start and
 * end points, starts the slide and shows the first message. Normal hints advance when the user
 * taps, and AutoClose hints advance on a four-second timer. After the last message NextMessage
 * runs the callback and calls Hide, which slides the panel back to its start point and destroys it
 * when that tween ends. messages, messageIndex and startPosition are shared across these steps, so
 * Init must run first.
 */
using System;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class HintMessageView : BaseUIView
{
	[SerializeField] private Image image;
	[SerializeField] private TMP_Text text;
	[SerializeField] private GameObject nextIcon;
	[SerializeField] private TMP_Text tapToContinueText;

	private string[] messages;
	private HintMessageType type;
	private Action callback;

	/// <summary>
	/// Gaps in reference units between the resting panel and the screen edge: PaddingX at the
	/// sides, PaddingYTop at the top, and a much larger PaddingYBottom for the bottom positions.
	/// </summary>
	private const float PaddingX = 10f;
	private const float PaddingYTop = 15f;
	private const float PaddingYBottom = 350f;
	private const float TweenDuration = 0.5f;

	private Vector2 startPosition;
	private Vector2 endPosition;

	private int messageIndex;

	/// <summary>
	/// Wraps the single message in a one-element array so both overloads share one setup path.
	/// </summary>
	public void Init(string id, BaseUIView parent, Sprite sprite, string message, HintMessageType type, HintMessagePosition position, Action callback = null)
	{
		Init(id, parent, sprite, new string[] { message }, type, position, callback);
	}

	public void Init(string id, BaseUIView parent, Sprite sprite, string[] messages, HintMessageType type, HintMessagePosition position, Action callback = null)
	{
		base.Init(id, parent);

		this.messages = messages;
		this.type = type;
		this.callback = callback;

		this.image.sprite = sprite;
		this.image.preserveAspect = true;

		this.startPosition = Vector2.zero;
		this.endPosition = Vector2.zero;

		// The layout treats plus or minus half the width and height as the screen edges. For
		// example, with height 1000 and a panel 200 tall, Top starts at y 500 + 200 = 700, fully
		// beyond the edge, and rests at 500 - 100 - 15 = 385.
		var width = UIManager.ReferenceWidth;
		var height = UIManager.ReferenceHeight / UIManager.AspectRatioFactor;

		// Along the axis it slides on, each case starts the panel one full panel size beyond the
		// edge and ends it half a panel plus padding inside. The corner cases therefore slide in
		// sideways at their final height.
		switch (position)
		{
			case HintMessagePosition.Top:

				this.startPosition.x = 0;
				this.startPosition.y = height / 2 + this.rectTransform.sizeDelta.y;

				this.endPosition.x = 0;
				this.endPosition.y = height / 2 - this.rectTransform.sizeDelta.y / 2 - PaddingYTop;
				break;

			case HintMessagePosition.TopRight:

				this.startPosition.x = width / 2 + this.rectTransform.sizeDelta.x;
				this.startPosition.y = height / 2 - this.rectTransform.sizeDelta.y / 2 - PaddingYTop;

				this.endPosition.x = width / 2 - this.rectTransform.sizeDelta.x / 2 - PaddingX;
				this.endPosition.y = height / 2 - this.rectTransform.sizeDelta.y / 2 - PaddingYTop;
				break;

			case HintMessagePosition.TopLeft:

				this.startPosition.x = -width / 2 - this.rectTransform.sizeDelta.x;
				this.startPosition.y = height / 2 - this.rectTransform.sizeDelta.y / 2 - PaddingYTop;

				this.endPosition.x = -width / 2 + this.rectTransform.sizeDelta.x / 2 + PaddingX;
				this.endPosition.y = height / 2 - this.rectTransform.sizeDelta.y / 2 - PaddingYTop;
				break;

			case HintMessagePosition.Bottom:

				this.startPosition.x = 0;
				this.startPosition.y = -height / 2 - this.rectTransform.sizeDelta.y;

				this.endPosition.x = 0;
				this.endPosition.y = -height / 2 + this.rectTransform.sizeDelta.y / 2 + PaddingYBottom;
				break;

			case HintMessagePosition.BottomRight:

				this.startPosition.x = width / 2 + this.rectTransform.sizeDelta.x;
				this.startPosition.y = -height / 2 + this.rectTransform.sizeDelta.y / 2 + PaddingYBottom;

				this.endPosition.x = width / 2 - this.rectTransform.sizeDelta.x / 2 - PaddingX;
				this.endPosition.y = -height / 2 + this.rectTransform.sizeDelta.y / 2 + PaddingYBottom;
				break;

			case HintMessagePosition.BottomLeft:

				this.startPosition.x = -width / 2 - this.rectTransform.sizeDelta.x;
				this.startPosition.y = -height / 2 + this.rectTransform.sizeDelta.y / 2 + PaddingYBottom;

				this.endPosition.x = -width / 2 + this.rectTransform.sizeDelta.x / 2 + PaddingX;
				this.endPosition.y = -height / 2 + this.rectTransform.sizeDelta.y / 2 + PaddingYBottom;
				break;
		}
		
		// Places the panel at its off-screen start before any tween runs.
		this.rectTransform.anchoredPosition = startPosition;

		// Both points stay zero only when position matches none of the cases. In that case no
		// slide is started and endPosition is set to a top-centred spot instead.
		if (startPosition != endPosition)
		{
			Go.to(this.rectTransform, TweenDuration, new GoTweenConfig().vector2Prop("anchoredPosition", endPosition));
		}
		else
		{
			endPosition.x = 0;
			endPosition.y = height / 2 - this.rectTransform.sizeDelta.y / 2 - PaddingX;
		}

		// For a newly created view messageIndex is zero, so the first message is shown.
		this.text.text = this.messages[this.messageIndex];

		this.RefreshNextIcon();

		// AutoClose hints advance themselves through Unity's name-based Invoke. NextButtonClick
		// ignores taps for every type except Normal.
		if (type == HintMessageType.AutoClose)
		{
			Invoke("NextMessage", 4f);
		}

		// The tap-to-continue prompt is shown only for Normal hints, the one type the user
		// advances by tapping.
		if (this.type != HintMessageType.Normal)
		{
			this.tapToContinueText.gameObject.SetActive(false);
		}
		else
		{
			LocalisationManager.ApplyLocaleId(this.tapToContinueText, "tap_to_continue");
		}
	}

	/// <summary>
	/// The slide back to startPosition runs whatever value animated has. Existing tweens are killed
	/// first, so an unfinished slide-in does not keep driving anchoredPosition against the
	/// slide-out.
	/// </summary>
	public override void Hide(bool animated = false, bool recursively = true)
	{
		base.Hide(animated, recursively);

		Go.killAllTweensWithTarget(this.rectTransform);

		var tween = Go.to(this.rectTransform, TweenDuration, new GoTweenConfig().vector2Prop("anchoredPosition", startPosition));

		tween.setOnCompleteHandler(this.OnHideTweenComplete);
	}

	/// <summary>
	/// Destroys the finished tween and then the view itself, so the panel is removed only after it
	/// is back at its start point.
	/// </summary>
	private void OnHideTweenComplete(AbstractGoTween tween)
	{
		tween.destroy();

		this.SafeDestroy();
	}

	/// <summary>
	/// Stops any tween still driving the rectTransform when the view is disposed.
	/// </summary>
	public override void InternalDispose()
	{
		base.InternalDispose();

		Go.killAllTweensWithTarget(this.rectTransform);
	}

	/// <summary>
	/// The Active check stops a pending Invoke or a late tap from acting while the view is
	/// inactive. Past the last message the callback runs and the view is hidden.
	/// </summary>
	private void NextMessage()
	{
		if (!this.Active)
		{
			return;
		}

		this.RefreshNextIcon();

		this.messageIndex++;

		// For example, with three messages, indexes 0 to 2 are shown, and the advance that reaches
		// 3 ends the sequence.
		if (this.messageIndex < this.messages.Length)
		{
			this.text.text = this.messages[this.messageIndex];

			if (this.type == HintMessageType.AutoClose)
			{
				Invoke("NextMessage", 4f);
			}
		}
		else
		{
			if (this.callback != null)
			{
				callback.Invoke();
			}

			this.Hide(false, true);	
		}
	}

	private void RefreshNextIcon()
	{
		// The next icon is visible only while a later message exists. With three messages it shows
		// at indexes 0 and 1 and hides at 2.
		this.nextIcon.gameObject.SetActive(this.messageIndex < this.messages.Length - 1);
	}

	/// <summary>
	/// Any primary mouse button press anywhere counts as a tap on the hint, not only presses on the
	/// panel.
	/// </summary>
	private void Update()
	{
		if (!this.Active)
		{
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			this.NextButtonClick();
		}
	}

	/// <summary>
	/// Update calls this on every press. The UsedImplicitly mark tells the IDE that this method
	/// also has callers it cannot see.
	/// </summary>
	[UsedImplicitly]
	public void NextButtonClick()
	{
		if (!this.Active)
		{
			return;
		}

		if (this.type != HintMessageType.Normal)
		{
			return;
		}

		this.NextMessage();
	}
}

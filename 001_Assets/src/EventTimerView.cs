/*
 * Shows an event's icon with a bar that fills from empty to full over the event's Duration, then
 * hides itself. Show replaces any running tween, and both Hide and tween completion destroy the
 * tween and deactivate the object.
 */
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Senso.Model.Config;

public class EventTimerView : BaseUIView
{

#pragma warning disable 0649
	[SerializeField]
	private Image fillImage;

	[SerializeField]
	private Image icon;
#pragma warning restore 0649

	private GoTween tween;



	public EventTimerView()
	{
		
	}

	public void Init(string id, BaseUIView parent, CMEvent cMEvent)
	{
		base.Init(id, parent);
	}
		
	public void Show(CMEvent cMEvent)
	{
		this.gameObject.SetActive(true);
		this.fillImage.fillAmount = 0.0f;
		this.icon.sprite = AssetManager.LoadFromBundleAndPath<Sprite>("initial", string.Format("Assets/Outpost/Textures/UI/EventIcons/ui_eventicon_{0}.png", cMEvent.Icon));
		// Destroying the old tween first stops a repeated Show from leaving two tweens driving
		// fillAmount.
		this.DestroyTween();

		this.tween = Go.to(this.fillImage, cMEvent.Duration, new GoTweenConfig().floatProp("fillAmount", 1.0f));
		this.tween.setOnCompleteHandler(this.OnTweenComplete);
	}

	/// <summary>
	/// Completion routes through Hide, so the finished tween is destroyed and the field is cleared.
	/// </summary>
	private void OnTweenComplete(AbstractGoTween tween)
	{
		Hide();
	}

	public void Hide()
	{
		DestroyTween();
		this.gameObject.SetActive(false);
	}

	private void DestroyTween()
	{
		if (this.tween != null)
		{
			this.tween.destroy();
			this.tween = null;
		}
	}
}

/*
 * Shows a ring and a seconds label that count down a timed interaction. ShowInteraction records
 * the start time and draws at once. LateUpdate then redraws every frame from Time.time, and once
 * progress reaches 1 the interaction stops updating. The ring fill and the label are written only
 * when their values change.
 */
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View
{
  public class InteractionTimerView : BaseUIView
  {
    /// <summary>
    /// Labels for 0 to 10 seconds are cached, but UpdateTimer uses them only below 10 and formats
    /// larger values on the fly.
    /// </summary>
    private static readonly string[] timerLabels = {"0s", "1s", "2s", "3s", "4s", "5s", "6s", "7s", "8s", "9s", "10s"};

    [SerializeField]
    private Image ring;
    [SerializeField]
    private TextMeshProUGUI timerLabel;

    private bool interacting;
    private float interactionStartTime;
    private float interactionDuration;
    private float lastInteractionProgress;
    private int lastRoundedTimeLeft;

    public void Init(EntityView source)
    {

    }

    protected override void Awake()
    {
      base.Awake();

      gameObject.SetActive(false);
    }

    public void ShowInteraction(float duration)
    {
      interacting = true;
      enabled = true;

      interactionDuration = duration;
      interactionStartTime = Time.time;

      UpdateInteraction();
    }

    private void LateUpdate()
    {
      UpdateInteraction();
    }

    public void HideInteraction()
    {
      interacting = false;
      enabled = true;
    }

    public void UpdateInteraction()
    {
      if (interacting)
      {
        float interactionTime = Time.time - interactionStartTime;
        float interactionProgress = interactionTime / interactionDuration;

        UpdateInteractionProgress(interactionProgress);
        UpdateTimer(interactionDuration - interactionTime);

        // Progress of 1 or more ends the interaction, so the ring keeps its last fill and later
        // frames change nothing.
        if (interactionProgress >= 1) HideInteraction();
      }
    }

    private void UpdateTimer(float timeLeft)
    {
      // CeilToInt rounds up, so 2.3 seconds left shows 3s, and Max clamps any overshoot past the
      // end to 0.
      int roundTime = Mathf.Max(0, Mathf.CeilToInt(timeLeft));

      if (roundTime == lastRoundedTimeLeft) return;

      lastRoundedTimeLeft = roundTime;
      timerLabel.text = roundTime < 10 ? timerLabels[roundTime] : $"{roundTime}s";
    }

    private void UpdateInteractionProgress(float interactionProgress)
    {
      if (Mathf.Approximately(interactionProgress, lastInteractionProgress)) return;

      lastInteractionProgress = interactionProgress;
      ring.fillAmount = interactionProgress;
    }

    public override void Show(bool animated = false, bool recursively = true)
    {
      base.Show(animated, recursively);
      gameObject.SetActive(true);
    }

    public override void Hide(bool animated = false, bool recursively = true)
    {
      base.Hide(animated, recursively);
      gameObject.SetActive(false);
    }
  }
}

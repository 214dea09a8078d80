using UnityEngine;

/// <summary>
/// Pops its object in (a springy scale from startScale up to its own scale) each time it is enabled.
/// </summary>
public class GumPanel : MonoBehaviour
{
    [SerializeField] private float startScale = 0.8f;
    [SerializeField] private float duration = 0.25f;
    [SerializeField] private GoEaseType easeType = GoEaseType.BackOut;

    private Vector3 initialScale = Vector3.one;
    private GoTween tween;

    private void Awake()
    {
        initialScale = transform.localScale;
    }

    private void OnEnable()
    {
        // Any running pop is dropped, so a quick re-enable starts one clean tween on the scale.
        ClearTween();

        // With scale 1 and startScale 0.8, the object starts at 0.8 and springs up to 1. BackOut
        // briefly overshoots.
        transform.localScale = initialScale * startScale;
        tween = Go.to(transform, duration, new GoTweenConfig()
            .scale(initialScale)
            .setEaseType(easeType));
    }

    private void OnDisable()
    {
        ClearTween();
        // Restores full scale so a disable mid-pop doesn't leave the object shrunk.
        transform.localScale = initialScale;
    }

    private void OnDestroy()
    {
        ClearTween();
    }

    private void ClearTween()
    {
        if (tween == null)
        {
            return;
        }

        tween.destroy();
        tween = null;
    }
}

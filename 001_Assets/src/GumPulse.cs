using UnityEngine;

/// <summary>
/// Makes its object throb (scale up and down) while the component is enabled; disabling it puts the scale back.
/// </summary>
public class GumPulse : MonoBehaviour
{
    [SerializeField] private float pulseScale = 1.1f;
    [SerializeField] private float pulseFrequency = 2f;

    private Vector3 initialScale = Vector3.one;
    private float time;

    private void OnEnable()
    {
        // The rest scale is taken on every enable, and OnDisable restores it.
        initialScale = transform.localScale;
        time = 0f;
    }

    private void Update()
    {
        time += Time.deltaTime;

        // The wave runs from 0 to 1 and starts at 0, so there is no jump. With pulseScale 1.1 and
        // frequency 2, the scale goes 1, 1.1, 1 twice a second.
        var wave = 0.5f - 0.5f * Mathf.Cos(time * pulseFrequency * 2f * Mathf.PI);
        transform.localScale = initialScale * (1f + (pulseScale - 1f) * wave);
    }

    private void OnDisable()
    {
        transform.localScale = initialScale;
    }
}

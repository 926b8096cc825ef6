using System.Collections;
using UnityEngine;

/// <summary>
/// Sits on a popup label and gives it a short pulse when an upgrade changed its value. The label's
/// text is already set by the caller; this only marks the change.
/// </summary>
public class UpgradeEffect : MonoBehaviour
{
    [SerializeField] private float pulseScale = 1.2f;
    [SerializeField] private float pulseTime = 0.3f;

    private Coroutine pulse;

    /// <summary>
    /// Target first, as the callers pass the upgraded value before the current one. An unchanged
    /// value gives no pulse.
    /// </summary>
    public void Refresh(double target, double current)
    {
        if (target == current || !gameObject.activeInHierarchy)
            return;

        if (pulse != null)
            StopCoroutine(pulse);

        pulse = StartCoroutine(Pulse());
    }

    private IEnumerator Pulse()
    {
        float time = 0;

        while (time < pulseTime)
        {
            // Up for the first half, back down for the second.
            float t = time / pulseTime;
            float scale = 1 + (pulseScale - 1) * (t < 0.5f ? t * 2 : (1 - t) * 2);
            transform.localScale = Vector3.one * scale;
            time += Time.deltaTime;
            yield return null;
        }

        transform.localScale = Vector3.one;
    }
}

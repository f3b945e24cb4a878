using UnityEngine;
using System.Collections;

/// <summary>
/// Coroutines that blend a CanvasGroup's alpha from its current value to a target over a duration,
/// then set the exact target.
/// </summary>
public static class FadeInOut
{
    public static IEnumerator FadeIn(CanvasGroup group, float alpha, float duration)
    {
        float time = 0;
        float originalAlpha = group.alpha;

        // Uses scaled frame time and checks once per end of frame. If duration is zero or less,
        // the loop never runs and alpha jumps to the target.
        while (time < duration)
        {
            time += Time.deltaTime;
            group.alpha = Mathf.Lerp(originalAlpha, alpha, time / duration);
            yield return new WaitForEndOfFrame();
        }

        group.alpha = alpha;
    }

    public static IEnumerator FadeOut(CanvasGroup group, float alpha, float duration)
    {
        float time = 0;
        float originalAlpha = group.alpha;

        while (time < duration)
        {
            time += Time.deltaTime;
            group.alpha = Mathf.Lerp(originalAlpha, alpha, time / duration);
            yield return new WaitForEndOfFrame();
        }

        group.alpha = alpha;
    }
}

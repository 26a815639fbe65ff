using System.Collections;
using UnityEngine;

public static class HitStop
{
    /// <summary>
    /// Defaults scale time to 0.1 for 0.05 real seconds; the request is dropped when the runner is
    /// inactive, because coroutines cannot start then.
    /// </summary>
    public static void Request(MonoBehaviour runner, float duration = 0.05f, float timeScale = 0.1f)
    {
        if (runner != null && runner.gameObject.activeInHierarchy)
        {
            runner.StartCoroutine(Routine(duration, timeScale));
        }
    }

    private static IEnumerator Routine(float duration, float timeScale)
    {
        // Restores whatever scale was active before, so overlapping requests restore in the order
        // they finish.
        float prev = Time.timeScale;
        Time.timeScale = timeScale;
        // Realtime wait, because a scaled wait would stretch tenfold under the reduced scale.
        yield return new WaitForSecondsRealtime(duration);
        Time.timeScale = prev;
    }
}

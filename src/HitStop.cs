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

    // Overlapping hit stops share one restore: the first finds the scale, the last to end puts it
    // back.
    private static int _waiting;
    private static float _restoreScale = 1f;
    private static float _stopScale = -1f;

    private static IEnumerator Routine(float duration, float timeScale)
    {
        // A scale no hit stop set (none waiting, or a pause or level-up set it since) is the one to
        // put back.
        if (Time.timeScale != _stopScale)
        {
            _waiting = 0;
            _restoreScale = Time.timeScale;
        }
        _waiting++;
        _stopScale = Time.timeScale = timeScale;
        // Realtime wait, because a scaled wait would stretch tenfold under the reduced scale.
        yield return new WaitForSecondsRealtime(duration);
        // A scale set meanwhile by a pause or level-up is left for them to give back.
        if (--_waiting == 0 && Time.timeScale == _stopScale)
        {
            Time.timeScale = _restoreScale;
        }
    }
}

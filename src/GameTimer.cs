/*
 * Keeps one run clock that persists across scene loads and counts unscaled seconds while it runs.
 * A later copy destroys itself in Awake. Time scale has no effect on this clock, so it pauses only
 * through StopTimer.
 */
using UnityEngine;

public class GameTimer : MonoBehaviour
{
    public static GameTimer Instance { get; private set; }

    private float _elapsed;
    public float Elapsed => _elapsed;

    private bool _isRunning = true;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (!_isRunning) return;
        _elapsed += Time.unscaledDeltaTime;
    }

    public void ResetTimer()
    {
        _elapsed = 0f;
    }

    public void StartTimer()
    {
        _isRunning = true;
    }

    public void StopTimer()
    {
        _isRunning = false;
    }

    public int GetMinutes()
    {
        return Mathf.FloorToInt(_elapsed / 60f);
    }

    public int GetSeconds()
    {
        return Mathf.FloorToInt(_elapsed % 60f);
    }
}

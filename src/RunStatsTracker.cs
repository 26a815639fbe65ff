using UnityEngine;

/// <summary>
/// Persistent singleton holding the run's kill count; a second instance destroys its whole
/// GameObject in Awake, as GameTimer does.
/// </summary>
public class RunStatsTracker : MonoBehaviour
{
    public static RunStatsTracker Instance { get; private set; }

    private int _killCount;
    public int KillCount => _killCount;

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

    public void RegisterEnemyKill()
    {
        _killCount++;
    }

    public void ResetStats()
    {
        _killCount = 0;
    }
}

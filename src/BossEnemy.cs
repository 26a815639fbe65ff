using System;
using UnityEngine;

/// <summary>
/// Marks the boss that WaveManager spawns and turns its EnemyHealth death into a single Defeated
/// event carrying this boss.
/// </summary>
public class BossEnemy : MonoBehaviour
{
    [Header("Boss")]
    public string bossName = "Boss";
    public EnemyHealth enemyHealth;

    public event Action<BossEnemy> Defeated;

    void Awake()
    {
        if (enemyHealth == null)
            enemyHealth = GetComponent<EnemyHealth>();
    }

    /// <summary>
    /// Binds to this boss's own EnemyHealth. Removing before adding keeps a second call from
    /// subscribing twice.
    /// </summary>
    public void InitializeFromWave(WaveManager wave)
    {
        if (enemyHealth == null)
            enemyHealth = GetComponent<EnemyHealth>();
        if (enemyHealth == null)
        {
            Debug.LogWarning("[BossEnemy] EnemyHealth가 없어 보스 처치를 알릴 수 없습니다.", this);
            return;
        }

        enemyHealth.Died -= OnDied;
        enemyHealth.Died += OnDied;
    }

    void OnDied(EnemyHealth health)
    {
        // Unsubscribing first keeps Defeated to a single raise for this boss.
        health.Died -= OnDied;
        Defeated?.Invoke(this);
    }
}

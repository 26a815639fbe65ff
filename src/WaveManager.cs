/*
 * Drives the stage timeline: it reads elapsed time from a GameTimer or counts unscaled time
 * itself, spawns bosses at the configured times, and supplies a spawn interval, enemy cap and HP
 * and speed multipliers that grow per minute and ease off while a boss lives. Each boss is
 * registered with the EnemySpawner and watched through its Defeated event. A defeat drops
 * experience pickups, may place a scene portal and raises BossDefeated. StopTimer halts boss
 * checks and the local count.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WaveManager : MonoBehaviour
{
    [Header("Refs")]
    public EnemySpawner enemySpawner;
    public GameTimer gameTimer;

    public GameObject bossPrefab;
    [Header("Portal On Boss Defeat")]
    public GameObject stage1ToStage2PortalPrefab;
    public GameObject stage2ToStage1PortalPrefab;
    [Header("Time Scaling")]
    [Tooltip("시작 스폰 간격(초)")]
    public float baseSpawnInterval = 2.5f;
    [Tooltip("1분당 스폰 간격 감소량. 최소 간격 = baseSpawnInterval - (분 * decayPerMinute)")]
    public float spawnIntervalDecayPerMinute = 0.3f;
    public float minSpawnInterval = 0.8f;

    [Tooltip("시작 최대 적 수")]
    public int baseMaxEnemies = 10;
    [Tooltip("1분당 최대 적 수 증가량")]
    public float maxEnemiesGrowthPerMinute = 1.5f;
    public int maxMaxEnemies = 25;

    [Tooltip("1분당 적 HP 배수 증가 (1 + 분 * 이 값)")]
    public float hpMultiplierPerMinute = 0.15f;

    [Tooltip("1분당 적 속도 배수 증가 (1 + 분 * 이 값)")]
    public float speedMultiplierPerMinute = 0.05f;

    [Header("Boss")]
    [Tooltip("보스가 스폰되는 게임 시간(초). 예: 60, 120, 180")]
    public float[] bossSpawnTimes = new float[] { 60f, 120f };

    public string bossName = "Boss";
    public float bossHpMultiplier = 6f;
    public float bossSpeedMultiplier = 0.9f;
    public int bossRewardDropCount = 12;
    public int bossRewardExpAmount = 4;

    [Header("Boss Policy")]
    public float bossAliveEnemyCapMultiplier = 0.5f;
    public float bossAliveSpawnIntervalMultiplier = 1.8f;
    public float bossRewardScatterRadius = 1.6f;

    [Tooltip("켜면 보스가 죽은 위치에 포탈을 냅니다. 끄면 아래 씬별 고정 좌표를 사용합니다.")]
    public bool spawnPortalAtBossDeathPosition = true;

    [Tooltip("보스 사망 지점 기준 포탈 위치 보정")]
    public Vector3 portalSpawnOffset = Vector3.zero;

    [Tooltip("spawnPortalAtBossDeathPosition이 꺼져 있을 때 SampleScene용")]
    public Vector3 stage1PortalPosition = new Vector3(0f, -3.2f, 0f);

    [Tooltip("spawnPortalAtBossDeathPosition이 꺼져 있을 때 Stage2용")]
    public Vector3 stage2PortalPosition = new Vector3(0f, 3.2f, 0f);

    public event Action<string> BossSpawned;
    public event Action<string> BossDefeated;

    /// <summary>
    /// Counted only while no GameTimer is set; otherwise TotalElapsed reads the timer.
    /// </summary>
    float _totalElapsed;
    /// <summary>
    /// Index into bossSpawnTimes; it increments on each spawn attempt and returns to 0 only in
    /// Start and ResetAll.
    /// </summary>
    int _nextBossIndex;
    BossEnemy _activeBoss;
    bool _isRunning = true;

    float TotalElapsed
    {
        get
        {
            if (gameTimer != null)
                return gameTimer.Elapsed;

            return _totalElapsed;
        }
    }

    /// <summary>
    /// Fractional minutes feed every scaling formula, so values change smoothly rather than in
    /// steps.
    /// </summary>
    float Minutes => TotalElapsed / 60f;

    public bool IsRunning => _isRunning;
    public bool IsBossAlive => _activeBoss != null;
    public BossEnemy ActiveBoss => _activeBoss;
    public float TimeUntilNextBoss => GetTimeUntilNextBoss();

    float GetTimeUntilNextBoss()
    {
        // Zero means no boss is pending, because none are configured or all have been reached;
        // WaveUI hides its countdown on zero.
        if (bossSpawnTimes == null || bossSpawnTimes.Length == 0)
            return 0f;

        if (_nextBossIndex >= bossSpawnTimes.Length)
            return 0f;

        return Mathf.Max(0f, bossSpawnTimes[_nextBossIndex] - TotalElapsed);
    }

    void Awake()
    {
        if (enemySpawner == null)
            enemySpawner = FindFirstObjectByType<EnemySpawner>();

        // Tries the singleton first, then any GameTimer in the scene; Update keeps retrying the
        // singleton while this is still unset.
        if (gameTimer == null && GameTimer.Instance != null)
            gameTimer = GameTimer.Instance;

        if (gameTimer == null)
            gameTimer = FindFirstObjectByType<GameTimer>();
    }

    void Start()
    {
        if (gameTimer == null)
            _totalElapsed = 0f;

        _nextBossIndex = 0;
    }

    void Update()
    {
        if (!_isRunning)
            return;

        if (gameTimer == null && GameTimer.Instance != null)
            gameTimer = GameTimer.Instance;

        // Unscaled time keeps the local count running while timeScale is zero.
        if (gameTimer == null)
            _totalElapsed += Time.unscaledDeltaTime;

        // Only the entry at _nextBossIndex is checked, so entries fire in array order; if several
        // times have passed, one boss spawns per frame until caught up.
        if (bossSpawnTimes != null &&
            _nextBossIndex < bossSpawnTimes.Length &&
            TotalElapsed >= bossSpawnTimes[_nextBossIndex])
        {
            SpawnBoss();
        }
    }

    public void ResetAll()
    {
        if (gameTimer != null)
            gameTimer.ResetTimer();
        else
            _totalElapsed = 0f;

        _nextBossIndex = 0;
        _activeBoss = null;
    }

    public void StartTimer()
    {
        _isRunning = true;
    }

    public void StopTimer()
    {
        _isRunning = false;
    }

    public float GetSpawnInterval(float fallback)
    {
        // At 2 minutes with defaults: 2.5 - 2 × 0.3 = 1.9 s; with a boss alive, 1.9 × 1.8 = 3.42
        // s. The boss multiplier is floored at 1, so a boss cannot speed spawning up.
        float interval = Mathf.Max(minSpawnInterval, baseSpawnInterval - Minutes * spawnIntervalDecayPerMinute);

        if (IsBossAlive)
            interval *= Mathf.Max(1f, bossAliveSpawnIntervalMultiplier);

        return Mathf.Max(minSpawnInterval, interval);
    }

    public int GetMaxEnemies(int fallback)
    {
        // At 4 minutes: 10 + 4 × 1.5 = 16, under the cap of 25; a living boss halves it to 8, and
        // the result is never below 1.
        int maxEnemies = Mathf.Min(maxMaxEnemies, Mathf.RoundToInt(baseMaxEnemies + Minutes * maxEnemiesGrowthPerMinute));

        if (IsBossAlive)
            maxEnemies = Mathf.Max(1, Mathf.RoundToInt(maxEnemies * Mathf.Clamp01(bossAliveEnemyCapMultiplier)));

        return Mathf.Max(1, maxEnemies);
    }

    public float GetEnemyHpMultiplier(bool isBoss)
    {
        // At 2 minutes with defaults a normal enemy gets 1 + 2 × 0.15 = 1.3 and a boss 1.3 × 6 =
        // 7.8; the boss value is floored at 1, others at 0.1.
        float baseMultiplier = 1f + Minutes * hpMultiplierPerMinute;
        if (!isBoss)
            return Mathf.Max(0.1f, baseMultiplier);

        return Mathf.Max(1f, baseMultiplier * bossHpMultiplier);
    }

    public float GetEnemySpeedMultiplier(bool isBoss)
    {
        float baseMultiplier = 1f + Minutes * speedMultiplierPerMinute;
        if (!isBoss)
            return Mathf.Max(0.1f, baseMultiplier);

        return Mathf.Max(0.1f, baseMultiplier * bossSpeedMultiplier);
    }

    void SpawnBoss()
    {
        // Prefab fallback order: this component's bossPrefab, then the spawner's bossPrefab, then
        // the spawner's regular enemyPrefab.
        GameObject bossPrefabToSpawn = bossPrefab;

        if (bossPrefabToSpawn == null && enemySpawner != null)
            bossPrefabToSpawn = enemySpawner.bossPrefab;

        if (bossPrefabToSpawn == null && enemySpawner != null)
            bossPrefabToSpawn = enemySpawner.enemyPrefab;

        // Advancing before the null check makes a missing prefab use up the slot instead of
        // warning every frame.
        _nextBossIndex++;

        if (bossPrefabToSpawn == null)
        {
            Debug.LogWarning("[WaveManager] Boss prefab is not assigned; skipping this boss slot.");
            return;
        }

        Vector3 spawnPos = enemySpawner != null ? enemySpawner.GetSpawnPosition() : transform.position;
        GameObject bossObj = Instantiate(bossPrefabToSpawn, spawnPos, Quaternion.identity);

        if (enemySpawner != null)
        {
            enemySpawner.RegisterSpawned(bossObj);
            enemySpawner.ApplyWaveModifiers(bossObj, true);
        }

        // A prefab without BossEnemy gets one added, so a regular enemy prefab can still act as
        // the boss.
        _activeBoss = bossObj.GetComponent<BossEnemy>();
        if (_activeBoss == null)
            _activeBoss = bossObj.AddComponent<BossEnemy>();

        _activeBoss.bossName = string.IsNullOrWhiteSpace(bossName) ? "Boss" : bossName;
        _activeBoss.InitializeFromWave(this);
        // Removing before adding leaves exactly one handler on this boss.
        _activeBoss.Defeated -= OnBossDefeated;
        _activeBoss.Defeated += OnBossDefeated;

        BossSpawned?.Invoke(_activeBoss.bossName);
    }

    void OnBossDefeated(BossEnemy boss)
    {
        if (boss == null)
            return;

        // A defeat from any boss other than the current one, such as one replaced by a later
        // spawn, is ignored: no reward, portal or event.
        if (_activeBoss != boss)
            return;

        SpawnBossReward(boss.transform.position, boss);
        TrySpawnPortalForCurrentScene(boss.transform.position);

        _activeBoss.Defeated -= OnBossDefeated;
        _activeBoss = null;

        BossDefeated?.Invoke(boss.bossName);
    }

    void TrySpawnPortalForCurrentScene(Vector3 bossDeathPosition)
    {
        string sceneName = SceneManager.GetActiveScene().name;

        GameObject portalPrefab = null;
        Vector3 portalSpawnPosition;

        // SampleScene and Stage3 share the stage-one portal prefab and position; any other scene
        // gets no portal.
        if (sceneName == "SampleScene" || sceneName == "Stage3")
        {
            portalPrefab = stage1ToStage2PortalPrefab;
            portalSpawnPosition = spawnPortalAtBossDeathPosition
                ? bossDeathPosition + portalSpawnOffset
                : stage1PortalPosition;
        }
        else if (sceneName == "Stage2")
        {
            portalPrefab = stage2ToStage1PortalPrefab;
            portalSpawnPosition = spawnPortalAtBossDeathPosition
                ? bossDeathPosition + portalSpawnOffset
                : stage2PortalPosition;
        }
        else
        {
            return;
        }

        if (portalPrefab == null)
        {
            Debug.LogWarning($"[WaveManager] Portal prefab is not assigned for scene '{sceneName}'.");
            return;
        }

        // Skips spawning while any StagePortal exists in the scene, so repeated boss kills place
        // at most one.
        if (FindFirstObjectByType<StagePortal>() != null)
            return;

        // Flattened to z 0 for the 2D plane, whichever position source was used.
        portalSpawnPosition.z = 0f;
        Instantiate(portalPrefab, portalSpawnPosition, Quaternion.identity);
    }

    void SpawnBossReward(Vector3 center, BossEnemy boss)
    {
        GameObject expPrefab = null;

        // The exp prefab comes from the boss's own EnemyHealth, else from the spawner's regular
        // enemy prefab; with neither, no reward drops.
        if (boss != null && boss.enemyHealth != null)
            expPrefab = boss.enemyHealth.expPrefab;

        if (expPrefab == null && enemySpawner != null && enemySpawner.enemyPrefab != null)
        {
            EnemyHealth enemyHealthPrefab = enemySpawner.enemyPrefab.GetComponent<EnemyHealth>();
            if (enemyHealthPrefab != null)
                expPrefab = enemyHealthPrefab.expPrefab;
        }

        if (expPrefab == null)
            return;

        for (int i = 0; i < bossRewardDropCount; i++)
        {
            // Each of bossRewardDropCount pickups lands at a random point within the scatter
            // radius and carries bossRewardExpAmount, 12 × 4 = 48 experience with defaults.
            Vector2 random = UnityEngine.Random.insideUnitCircle * bossRewardScatterRadius;
            Vector3 dropPos = center + new Vector3(random.x, random.y, 0f);

            GameObject expObj = Instantiate(expPrefab, dropPos, Quaternion.identity);
            Exp expData = expObj.GetComponent<Exp>();
            if (expData != null)
                expData.amount = bossRewardExpAmount;
        }
    }
}

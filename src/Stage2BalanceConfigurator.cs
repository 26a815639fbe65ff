using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Overrides spawner and wave tuning after any scene loads, but only when the active scene is named
/// "Stage2": the first scene through AfterSceneLoad, every later one through SceneManager.sceneLoaded.
/// </summary>
public static class Stage2BalanceConfigurator
{
    /// <summary>
    /// AfterSceneLoad fires after the first scene's Awake, so these values replace inspector values
    /// before the first Update.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void ApplyIfTargetScene()
    {
        // sceneLoaded runs after Awake and before Start, like AfterSceneLoad; removing first keeps
        // one subscription.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;

        Scene scene = SceneManager.GetActiveScene();
        if (scene.name != "Stage2")
            return;

        EnemySpawner spawner = Object.FindFirstObjectByType<EnemySpawner>();
        if (spawner != null)
        {
            spawner.firstSpawnDelay = 0.8f;
            spawner.spawnInterval = 2.2f;
            spawner.maxEnemies = 13;
            spawner.spawnMarginOutside = 2.0f;
        }

        WaveManager wave = Object.FindFirstObjectByType<WaveManager>();
        if (wave != null)
        {
            wave.baseSpawnInterval = 2.2f;
            wave.spawnIntervalDecayPerMinute = 0.35f;
            wave.minSpawnInterval = 0.75f;

            wave.baseMaxEnemies = 12;
            wave.maxMaxEnemies = 28;

            wave.hpMultiplierPerMinute = 0.18f;
            wave.speedMultiplierPerMinute = 0.07f;

            // Replaces the boss schedule wholesale. Times are seconds of game time.
            wave.bossSpawnTimes = new float[] { 45f, 95f, 150f };
            wave.bossName = "Stage2 Boss";
        }
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ApplyIfTargetScene();
    }
}

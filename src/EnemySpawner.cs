/*
 * Spawns enemies on a timer. The prefab is chosen by weight or falls back to a single one, and the
 * spawn point is just outside the camera view or around the spawner. A list of spawned instances
 * enforces a cap. A WaveManager, assigned or found at start, supplies the interval, the cap and
 * the hp and speed multipliers that ApplyWaveModifiers applies right after instantiation.
 * CleanupDestroyed drops destroyed enemies from the list using Unity's null check for destroyed
 * objects. Deactivated enemies are not null, so they stay counted.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allows selecting multiple enemy prefabs for random encounters.
/// </summary>
[System.Serializable]
public class WeightedEnemySpawn
{
    public GameObject prefab;
    [Min(0f)]
    public float weight = 1f;
}

public class EnemySpawner : MonoBehaviour
{
    [Header("Wave")]
    public WaveManager waveManager;

    [Header("Timing")]
    public float firstSpawnDelay = 1f;
    public float spawnInterval = 2.5f;

    [Header("Prefab")]
    public GameObject enemyPrefab;

    [Tooltip("비어 있지 않고 유효한 항목이 있으면 가중치로 이 목록에서만 고릅니다. 비우면 enemyPrefab만 사용합니다.")]
    public WeightedEnemySpawn[] weightedEnemyPrefabs;
    public GameObject bossPrefab;

    [Header("Spawn Area")]
    public bool spawnOutsideCamera = true;
    public float spawnMarginOutside = 1.5f;

    [Tooltip("spawnOutsideCamera가 꺼져 있을 때만 사용")]
    public float spawnRadius = 4f;
    public bool useRadius = true;
    public Vector2 spawnSize = new Vector2(3f, 3f);
    public Camera spawnCamera;

    [Header("Limit")]
    public int maxEnemies = 12;
    public bool limitByMax = true;

    /// <summary>
    /// Prunes destroyed entries first, so the count covers only objects that still exist.
    /// </summary>
    public int AliveCount
    {
        get
        {
            CleanupDestroyed();
            return _spawned.Count;
        }
    }

    List<GameObject> _spawned = new List<GameObject>();

    /// <summary>
    /// An absolute Time.time value. While the cap is reached it is not advanced, so a spawn happens
    /// on the first frame a slot frees up.
    /// </summary>
    float _nextSpawnTime;

    void Start()
    {
        if (waveManager == null)
            waveManager = FindFirstObjectByType<WaveManager>();

        CleanupDestroyed();
        _nextSpawnTime = Time.time + firstSpawnDelay;
    }

    void Update()
    {
        GameObject pick = PickEnemyPrefab();
        // With neither a weighted entry nor enemyPrefab set, the spawner stays idle.
        if (pick == null) return;

        if (Time.time < _nextSpawnTime)
            return;

        CleanupDestroyed();

        int aliveLimit = GetActiveMaxEnemies();
        // A cap of zero or less disables the limit, as does turning limitByMax off.
        if (limitByMax && aliveLimit > 0 && _spawned.Count >= aliveLimit)
            return;

        Vector3 pos = GetSpawnPosition();
        GameObject go = Instantiate(pick, pos, Quaternion.identity);

        RegisterSpawned(go);
        ApplyWaveModifiers(go, false);

        // The next interval is measured from this spawn and comes from the wave when one is
        // present.
        _nextSpawnTime = Time.time + GetActiveSpawnInterval();
    }

    public GameObject PickEnemyPrefab()
    {
        if (weightedEnemyPrefabs != null && weightedEnemyPrefabs.Length > 0)
        {
            float sum = 0f;
            for (int i = 0; i < weightedEnemyPrefabs.Length; i++)
            {
                WeightedEnemySpawn e = weightedEnemyPrefabs[i];
                if (e != null && e.prefab != null && e.weight > 0f)
                    sum += e.weight;
            }

            if (sum > 0f)
            {
                // With weights 1 and 3, sum is 4. A roll of 2.5 leaves 1.5 after the first entry
                // and -1.5 after the second, so the second prefab is chosen.
                float r = Random.Range(0f, sum);
                for (int i = 0; i < weightedEnemyPrefabs.Length; i++)
                {
                    WeightedEnemySpawn e = weightedEnemyPrefabs[i];
                    if (e == null || e.prefab == null || e.weight <= 0f) continue;
                    r -= e.weight;
                    if (r <= 0f) return e.prefab;
                }
            }
        }

        // Reached when there are no valid weighted entries, or when rounding leaves r above zero
        // after the loop.
        return enemyPrefab;
    }

    public Vector3 GetSpawnPosition()
    {
        if (spawnOutsideCamera)
        {
            // Without any camera, placement falls through to the radius or box around the spawner.
            Camera cam = spawnCamera != null ? spawnCamera : Camera.main;
            if (cam != null)
                return GetPositionOutsideCamera(cam);
        }

        Vector2 offset;

        if (useRadius && spawnRadius > 0f)
        {
            float angle = Random.Range(0f, Mathf.PI * 2f);
            // Picking the distance uniformly puts more spawns near the center than an even spread
            // over the disc would.
            float dist = Random.Range(0f, spawnRadius);
            offset = new Vector2(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist);
        }
        else
        {
            offset = new Vector2(
                Random.Range(-spawnSize.x * 0.5f, spawnSize.x * 0.5f),
                Random.Range(-spawnSize.y * 0.5f, spawnSize.y * 0.5f)
            );
        }

        return transform.position + (Vector3)offset;
    }

    public void RegisterSpawned(GameObject go)
    {
        if (go == null) return;
        _spawned.Add(go);
    }

    /// <summary>
    /// 스폰 시점에만 적용된다(이미 나온 적에는 영향 없음).
    /// </summary>
    public void ApplyWaveModifiers(GameObject go, bool isBoss)
    {
        if (go == null)
            return;

        float hpMul = 1f;
        float spdMul = 1f;
        if (waveManager != null)
        {
            hpMul = waveManager.GetEnemyHpMultiplier(isBoss);
            spdMul = waveManager.GetEnemySpeedMultiplier(isBoss);
        }

        EnemyHealth eh = go.GetComponent<EnemyHealth>();
        if (eh != null)
        {
            // For example, maxHP 3 with a multiplier of 1.4 gives 4.2, rounded to 4. The floor
            // keeps at least 1.
            int newMax = Mathf.Max(1, Mathf.RoundToInt(eh.maxHP * hpMul));
            eh.SetMaxHP(newMax, healToFull: true);
        }

        EnemyChase chase = go.GetComponent<EnemyChase>();
        if (chase != null)
        {
            // For example, 3.2 times 1.25 gives 4.0. The floor of 0.1 keeps the enemy moving.
            chase.speed = Mathf.Max(0.1f, chase.speed * spdMul);
        }
    }

    int GetActiveMaxEnemies()
    {
        if (waveManager == null)
            return maxEnemies;

        // The spawner's own maxEnemies is passed as the base value the wave works from.
        return waveManager.GetMaxEnemies(maxEnemies);
    }

    float GetActiveSpawnInterval()
    {
        if (waveManager == null)
            return spawnInterval;

        return waveManager.GetSpawnInterval(spawnInterval);
    }

    Vector3 GetPositionOutsideCamera(Camera cam)
    {
        // 2D에서 카메라가 Z=-10이면 플레인 Z=0이므로 depth 10. 음수 depth는 ViewportToWorldPoint가 NaN을 낼 수 있음.
        float depth = Mathf.Abs(cam.transform.position.z);
        if (depth < 0.001f)
            depth = 10f;

        Vector3 bl = cam.ViewportToWorldPoint(new Vector3(0f, 0f, depth));
        Vector3 tr = cam.ViewportToWorldPoint(new Vector3(1f, 1f, depth));

        float minX = bl.x - spawnMarginOutside;
        float maxX = tr.x + spawnMarginOutside;
        float minY = bl.y - spawnMarginOutside;
        float maxY = tr.y + spawnMarginOutside;

        // 0 is the left edge, 1 the right, 2 the bottom and 3 the top. The chosen edge coordinate
        // is fixed, and the other is random along the margin-widened rectangle.
        int side = Random.Range(0, 4);
        float x, y;

        switch (side)
        {
            case 0:
                x = minX;
                y = Random.Range(minY, maxY);
                break;
            case 1:
                x = maxX;
                y = Random.Range(minY, maxY);
                break;
            case 2:
                x = Random.Range(minX, maxX);
                y = minY;
                break;
            default:
                x = Random.Range(minX, maxX);
                y = maxY;
                break;
        }

        // bl.z is the plane depth units in front of the camera, so spawns share that plane.
        return new Vector3(x, y, bl.z);
    }

    void CleanupDestroyed()
    {
        for (int i = _spawned.Count - 1; i >= 0; i--)
        {
            // Walking backward keeps the indexes of unvisited entries valid while removing.
            if (_spawned[i] == null)
                _spawned.RemoveAt(i);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (spawnOutsideCamera)
        {
            Camera cam = spawnCamera != null ? spawnCamera : Camera.main;
            if (cam != null)
            {
                float depth = Mathf.Abs(cam.transform.position.z);
                if (depth < 0.001f)
                    depth = 10f;

                Vector3 bl = cam.ViewportToWorldPoint(new Vector3(0f, 0f, depth));
                Vector3 tr = cam.ViewportToWorldPoint(new Vector3(1f, 1f, depth));
                float m = spawnMarginOutside;
                Gizmos.color = new Color(1f, 0.3f, 0.3f, 0.5f);
                Vector3 center = new Vector3((bl.x + tr.x) * 0.5f, (bl.y + tr.y) * 0.5f, bl.z);
                // Draws the same margin-widened rectangle that GetPositionOutsideCamera spawns on.
                Vector3 size = new Vector3(tr.x - bl.x + m * 2f, tr.y - bl.y + m * 2f, 0.01f);
                Gizmos.DrawWireCube(center, size);
            }
            return;
        }

        Gizmos.color = new Color(1f, 0.3f, 0.3f, 0.4f);

        if (useRadius)
            Gizmos.DrawWireSphere(transform.position, spawnRadius);
        else
            Gizmos.DrawWireCube(transform.position, new Vector3(spawnSize.x, spawnSize.y, 0));
    }
}

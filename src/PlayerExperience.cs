/*
 * Tracks level and experience and counts pending level-ups for other code to consume one at a
 * time. Each level costs round(10 × 1.2^(level−1)) experience, recomputed in Start and after every
 * level-up; level 1 needs 10, level 2 needs 12 and level 3 needs 14.
 */
using UnityEngine;

public class PlayerExperience : MonoBehaviour
{
    public int level = 1;
    public int currentExp = 0;
    public int expToNext = 10;

    private int _pendingLevelUp;

    [Tooltip("Exp 오브젝트 트리거 반경에 곱합니다. 1이 기본.")]
    public float expPickupRadiusMultiplier = 1f;

    public int PendingLevelUp => _pendingLevelUp;

    private void Start()
    {
        RefreshExpToNext();
    }

    public void AddExp(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        currentExp += amount;

        // Loops so one large gain can grant several levels. At level 1 with 0 exp, AddExp(25)
        // leaves 3 exp at level 3 with two level-ups pending.
        while (currentExp >= expToNext)
        {
            currentExp -= expToNext;
            level++;
            _pendingLevelUp++;
            RefreshExpToNext();
        }
    }

    public void ConsumeLevelUp()
    {
        if (_pendingLevelUp > 0)
        {
            _pendingLevelUp--;
        }
    }

    private void RefreshExpToNext()
    {
        expToNext = Mathf.RoundToInt(10f * Mathf.Pow(1.2f, level - 1));
    }

    /// <summary>
    /// 씬에 있는 Exp의 트리거 크기를 현재 수집 배율로 맞춥니다.
    /// </summary>
    public void RefreshExpPickupRadiiInWorld()
    {
        Exp[] pickups = Object.FindObjectsByType<Exp>(FindObjectsSortMode.None);
        for (int i = 0; i < pickups.Length; i++)
        {
            if (pickups[i] != null)
            {
                pickups[i].ApplyPickupRadiusFromPlayer();
            }
        }
    }
}

/*
 * Turns the player's pending level-ups into a choice of up to three upgrades and applies the one
 * picked. Each frame, unless the pause menu or quit dialog is open, a pending level with no card
 * screen showing makes ShowChoice draw candidates through PickThree and IsUpgradeAvailable. It
 * then opens LevelUpUI and freezes time scale, the run timer and the wave timer. The UI's
 * callback, OnUpgradeSelected, applies the upgrade, unfreezes everything and consumes one pending
 * level. Every path that cannot show cards consumes the level as well, so a pending level never
 * stalls the game.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelUpManager : MonoBehaviour
{
    [Header("Refs")]
    public PlayerExperience playerExp;
    public LevelUpUI levelUpUI;

    /// <summary>
    /// Entries in this list may be null and are skipped. An entry listed twice can be offered twice
    /// in one draw.
    /// </summary>
    [Header("Upgrade Pool")]
    public List<UpgradeData> upgradePool = new List<UpgradeData>();

    void Awake()
    {
        if (playerExp == null)
        {
            // Falls back to the object tagged Player when no reference is set in the inspector.
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
                playerExp = playerObj.GetComponent<PlayerExperience>();
        }

        if (levelUpUI == null)
        {
            // Canvas 하위 UI까지 찾기
            levelUpUI = GetComponentInChildren<LevelUpUI>();
            if (levelUpUI == null)
                levelUpUI = FindFirstObjectByType<LevelUpUI>();
        }
    }

    void Update()
    {
        if (PauseMenuController.Instance != null && PauseMenuController.Instance.IsMenuOpen)
            return;
        if (QuitConfirmController.Instance != null && QuitConfirmController.Instance.IsOpen)
            return;

        // Handles one level per opening: with PendingLevelUp at 2, the second screen opens on the
        // first frame after the first choice consumed a level.
        if (playerExp != null && playerExp.PendingLevelUp > 0 && levelUpUI != null && !levelUpUI.IsShowing)
        {
            ShowChoice();
        }
    }

    private void ShowChoice()
    {
        // With nothing to offer, the level is consumed at once, so Update does not retry it every
        // frame.
        if (upgradePool == null || upgradePool.Count == 0)
        {
            playerExp.ConsumeLevelUp();
            return;
        }

        var options = PickThree();

        // 선택 가능한 카드가 하나도 없으면 UI를 열지 않고 PendingLevelUp만 소비한다.
        if (!HasAnyNonNullChoice(options))
        {
            if (playerExp != null) playerExp.ConsumeLevelUp();
            return;
        }

        if (levelUpUI == null)
        {
            Debug.LogError("[LevelUpManager] levelUpUI가 없어 레벨업을 처리할 수 없습니다. PendingLevelUp을 소비합니다.", this);
            playerExp.ConsumeLevelUp();
            return;
        }

        // Show reports whether the UI opened. The game is frozen only after a successful open, so
        // a failed open never leaves time stopped.
        if (!levelUpUI.Show(options, OnUpgradeSelected))
        {
            Debug.LogError("[LevelUpManager] LevelUp UI를 열지 못했습니다. 진행을 막지 않도록 PendingLevelUp을 소비합니다.", this);
            playerExp.ConsumeLevelUp();
            return;
        }

        // GameTimer counts unscaled time, so a time scale of zero alone would keep the clock
        // running. The clock and the wave timer are therefore stopped explicitly here and
        // restarted in OnUpgradeSelected.
        Time.timeScale = 0f;
        GameTimer timer = FindFirstObjectByType<GameTimer>();
        if (timer != null) timer.StopTimer();
        WaveManager wave = FindFirstObjectByType<WaveManager>();
        if (wave != null) wave.StopTimer();
    }

    /// <summary>
    /// Returns true when at least one slot holds a card. PickThree returns three nulls when the
    /// pool holds only null entries.
    /// </summary>
    private static bool HasAnyNonNullChoice(UpgradeData[] choices)
    {
        if (choices == null) return false;
        for (int i = 0; i < choices.Length; i++)
        {
            if (choices[i] != null) return true;
        }
        return false;
    }

    private UpgradeData[] PickThree()
    {
        // Slots beyond the number of candidates stay null: two candidates come back in random
        // order, followed by one null.
        UpgradeData[] result = new UpgradeData[3];
        List<UpgradeData> available = new List<UpgradeData>();

        GameObject playerObj = playerExp != null ? playerExp.gameObject : null;
        // Null when the player has no weapon manager. In that case every weapon and unlock upgrade
        // counts as unavailable.
        PlayerWeaponManager pwm = playerObj != null ? playerObj.GetComponent<PlayerWeaponManager>() : null;

        // Unlock 및 강화 조건 충족 여부 검사
        foreach (UpgradeData data in upgradePool)
        {
            if (IsUpgradeAvailable(data, pwm))
            {
                available.Add(data);
            }
        }

        // 후보가 0개일 때 방어 (모든 게 Max이거나 해금 안됨)
        if (available.Count == 0)
        {
            // 예외적으로 풀에 등록된 모든 강화안 보여주기
            foreach (UpgradeData data in upgradePool)
            {
                // This fallback ignores availability, so it can offer an upgrade for a weapon the
                // player lacks or an unlock for one already owned.
                if (data != null) available.Add(data);
            }
        }

        List<UpgradeData> pool = new List<UpgradeData>(available);
        // Draws without replacement: each pick removes its entry from a copy, so one list entry
        // appears at most once per draw.
        for (int i = 0; i < 3 && pool.Count > 0; i++)
        {
            // The int overload of Random.Range excludes the upper bound, so the index is always
            // within the list.
            int index = UnityEngine.Random.Range(0, pool.Count);
            result[i] = pool[index];
            pool.RemoveAt(index);
        }

        return result; 
    }
    
    private bool IsUpgradeAvailable(UpgradeData data, PlayerWeaponManager pwm)
    {
        if (data == null) return false;

        // Stat upgrades are always offered. Weapon upgrades are offered only once the weapon is
        // owned, and unlocks only while it is not. Types not listed fall to default and are always
        // offered.
        switch(data.type)
        {
            case UpgradeData.UpgradeType.MaxHP:
            case UpgradeData.UpgradeType.MoveSpeed:
                return true;

            case UpgradeData.UpgradeType.GunDamage:
            case UpgradeData.UpgradeType.GunCooldown:
                return pwm != null && pwm.HasWeapon<PlayerGun>();

            case UpgradeData.UpgradeType.BladeDamage:
                return pwm != null && pwm.HasWeapon<SpinningBlade>();

            case UpgradeData.UpgradeType.FieldDamage:
            case UpgradeData.UpgradeType.FieldRange:
                return pwm != null && pwm.HasWeapon<SpikeRing>();

            case UpgradeData.UpgradeType.BoomerangDamage:
                return pwm != null && pwm.HasWeapon<BoomerangWeapon>();

            case UpgradeData.UpgradeType.UnlockBlade:
                return pwm != null && !pwm.HasWeapon<SpinningBlade>();
            case UpgradeData.UpgradeType.UnlockField:
                return pwm != null && !pwm.HasWeapon<SpikeRing>();
            case UpgradeData.UpgradeType.UnlockBoomerang:
                return pwm != null && !pwm.HasWeapon<BoomerangWeapon>();

            case UpgradeData.UpgradeType.DashCooldown:
            case UpgradeData.UpgradeType.ExpPickupRadius:
                return true;

            default:
                return true;
        }
    }

    private void OnUpgradeSelected(UpgradeData data)
    {
        // A null choice returns early, which leaves the UI open, time frozen and the level still
        // pending.
        if (data == null) return;

        ApplyUpgrade(data);

        levelUpUI.Hide();
        // Time scale goes back to 1, not to whatever value it had before the level-up.
        Time.timeScale = 1f;
        GameTimer timer = FindFirstObjectByType<GameTimer>();
        if (timer != null) timer.StartTimer();
        WaveManager wave = FindFirstObjectByType<WaveManager>();
        if (wave != null) wave.StartTimer();
        // The level is consumed only after the choice is applied and the game resumed, so each
        // choice uses up one pending level.
        playerExp.ConsumeLevelUp();
    }

    private void ApplyUpgrade(UpgradeData data)
    {
        GameObject playerObj = playerExp != null ? playerExp.gameObject : null;
        if (playerObj == null) return;

        switch(data.type)
        {
            case UpgradeData.UpgradeType.MaxHP:
                PlayerHealth ph = playerObj.GetComponent<PlayerHealth>();
                if (ph != null)
                {
                     // Max HP rises, and current HP heals by the same rounded amount, capped at
                     // the new max: 40/100 with a value of 20 becomes 60/120.
                     ph.maxHP += Mathf.RoundToInt(data.value);
                     ph.hp = Mathf.Min(ph.hp + Mathf.RoundToInt(data.value), ph.maxHP);
                     ph.RefreshHpUI();
                }
                break;

            case UpgradeData.UpgradeType.MoveSpeed:
                PlayerControllerTopDown pc = playerObj.GetComponent<PlayerControllerTopDown>();
                if (pc != null) pc.moveSpeed += data.value;
                break;

            case UpgradeData.UpgradeType.GunDamage:
                PlayerGun pg = playerObj.GetComponentInChildren<PlayerGun>();
                // Damage upgrades round the float value to an int first, so a value of 1.6 adds 2.
                if (pg != null) pg.bulletDamage += Mathf.RoundToInt(data.value);
                break;

            case UpgradeData.UpgradeType.GunCooldown:
                PlayerGun pg2 = playerObj.GetComponentInChildren<PlayerGun>();
                // A negative value shortens the cooldown, with 0.1 s as the floor: 0.3 plus -0.25
                // gives 0.05, which is raised to 0.1.
                if (pg2 != null) pg2.shootCooldown = Mathf.Max(0.1f, pg2.shootCooldown + data.value);
                break;

            case UpgradeData.UpgradeType.BladeDamage:
                SpinningBlade blade = playerObj.GetComponentInChildren<SpinningBlade>();
                if (blade != null) blade.damage += Mathf.RoundToInt(data.value);
                break;
                
            case UpgradeData.UpgradeType.FieldDamage:
                SpikeRing field = playerObj.GetComponentInChildren<SpikeRing>();
                if (field != null) field.damage += Mathf.RoundToInt(data.value);
                break;

            case UpgradeData.UpgradeType.FieldRange:
                SpikeRing field2 = playerObj.GetComponentInChildren<SpikeRing>();
                if (field2 != null) field2.outerRadius += data.value;
                break;

            case UpgradeData.UpgradeType.BoomerangDamage:
                BoomerangWeapon boom = playerObj.GetComponentInChildren<BoomerangWeapon>();
                if (boom != null) boom.boomerangDamage += Mathf.RoundToInt(data.value);
                break;

            case UpgradeData.UpgradeType.UnlockBlade:
                PlayerWeaponManager pwmB = playerObj.GetComponent<PlayerWeaponManager>();
                // Also searches inactive children, since a weapon that is not yet unlocked may sit
                // disabled under the player. The first match is handed to the weapon manager.
                SpinningBlade[] bladeArr = playerObj.GetComponentsInChildren<SpinningBlade>(true);
                SpinningBlade bladeInst = (bladeArr != null && bladeArr.Length > 0) ? bladeArr[0] : null;
                if (pwmB != null && bladeInst != null) pwmB.AddWeapon(bladeInst);
                break;

            case UpgradeData.UpgradeType.UnlockField:
                PlayerWeaponManager pwmF = playerObj.GetComponent<PlayerWeaponManager>();
                SpikeRing[] fieldArr = playerObj.GetComponentsInChildren<SpikeRing>(true);
                SpikeRing fieldInst = (fieldArr != null && fieldArr.Length > 0) ? fieldArr[0] : null;
                Debug.Log($"[LevelUpManager] UnlockField 선택됨. pwm={(pwmF != null)}, comp={(fieldInst != null)}");
                if (pwmF != null && fieldInst != null)
                {
                    bool added = pwmF.AddWeapon(fieldInst);
                    Debug.Log($"[LevelUpManager] UnlockField -> AddWeapon 호출 결과: {added}, 대상={fieldInst.gameObject.name}");
                    // 시각화(링) 강제 활성화: ringVisual 지정 시 SpriteRenderer Enabled = true (Hierarchy에서 꺼져 있어도 강제 켬)
                    if (fieldInst.ringVisual != null)
                    {
                        SpriteRenderer sr = fieldInst.ringVisual.GetComponent<SpriteRenderer>();
                        if (sr != null)
                        {
                            sr.enabled = true;
                            Debug.Log("[LevelUpManager] UnlockField -> ringVisual SpriteRenderer 활성화: " + sr.gameObject.name);
                        }
                        else
                        {
                            Debug.LogWarning("[LevelUpManager] UnlockField: ringVisual에 SpriteRenderer가 없음");
                        }
                    }
                    else
                        Debug.LogWarning("[LevelUpManager] UnlockField: ringVisual이 지정되지 않음");
                }
                else
                {
                    if (pwmF == null) Debug.LogWarning("[LevelUpManager] UnlockField 실패: PlayerWeaponManager 를 찾지 못함");
                    if (fieldInst == null) Debug.LogWarning("[LevelUpManager] UnlockField 실패: Player 자식에서 SpikeRing 컴포넌트를 찾지 못함 (Field 오브젝트 위치/비활성 여부 확인)");
                }
                break;

            case UpgradeData.UpgradeType.UnlockBoomerang:
                PlayerWeaponManager pwmC = playerObj.GetComponent<PlayerWeaponManager>();
                BoomerangWeapon[] boomArr = playerObj.GetComponentsInChildren<BoomerangWeapon>(true);
                BoomerangWeapon boomInst = (boomArr != null && boomArr.Length > 0) ? boomArr[0] : null;
                if (pwmC != null && boomInst != null) pwmC.AddWeapon(boomInst);
                break;

            case UpgradeData.UpgradeType.DashCooldown:
                PlayerControllerTopDown pcDash = playerObj.GetComponent<PlayerControllerTopDown>();
                if (pcDash != null)
                {
                    // Uses the same clamp as the gun cooldown, with a floor of 0.12 s.
                    pcDash.dashCooldown = Mathf.Max(0.12f, pcDash.dashCooldown + data.value);
                }
                break;

            case UpgradeData.UpgradeType.ExpPickupRadius:
                if (playerExp != null)
                {
                    // The multiplier never drops below 1. The new value is then passed on through
                    // RefreshExpPickupRadiiInWorld.
                    playerExp.expPickupRadiusMultiplier = Mathf.Max(1f, playerExp.expPickupRadiusMultiplier + data.value);
                    playerExp.RefreshExpPickupRadiiInWorld();
                }
                break;
        }
    }
}

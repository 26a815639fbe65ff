/*
 * Checks game rules by driving real scenes through the S helper. Each test starts a fresh scene
 * with S.Start, sets fields directly, plays a number of frames, and then reads back the objects,
 * the time scale or the log. SetClock moves the shared GameTimer so that rules that depend on
 * elapsed time can be checked at a chosen minute. Clicks go through button names, so the pause,
 * quit and level-up dialogs are exercised the way a player would use them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules, branches and error paths the jobs rest on, related cases grouped.</summary>
public class RuleTests
{
    /// <summary>
    /// Writes GameTimer's private _elapsed field through reflection, so the wave values and the
    /// run-stats text see that many seconds without playing them.
    /// </summary>
    static void SetClock(float seconds) =>
        typeof(GameTimer).GetField("_elapsed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GameTimer.Instance, seconds);

    [Fact]
    public void ExpRequirementGrowsAndOneGainGivesSeveralLevelUps()
    {
        S.Start();
        S.Play(1);
        var exp = S.P<PlayerExperience>();
        // A negative gain must leave currentExp at zero rather than pushing it below.
        exp.AddExp(-5);
        Assert.Equal(0, exp.currentExp);
        // 37 clears the requirements 10, 12 and 14 in turn with 1 left over, so level goes from 1
        // to 4, three choices are queued, and the next requirement is 17; no frame has run yet, so
        // none of them has been shown.
        exp.AddExp(10 + 12 + 14 + 1);
        Assert.Equal((4, 3, 1, 17), (exp.level, exp.PendingLevelUp, exp.currentExp, exp.expToNext));
    }

    [Fact]
    public void LevelUpsThatCannotShowAreConsumed()
    {
        S.Start();
        var manager = S.Find<LevelUpManager>();
        var exp = S.P<PlayerExperience>();
        var ui = S.Find<LevelUpUI>();

        // An empty pool, a pool holding only null, and a card button removed from the UI are three
        // cases where no choice can be shown; each must drop the queued level-up instead of
        // leaving it waiting.
        manager.upgradePool.Clear();
        exp.AddExp(10);
        S.Play(1);
        Assert.Equal(0, exp.PendingLevelUp);

        manager.upgradePool = new List<UpgradeData> { null };
        exp.AddExp(exp.expToNext);
        S.Play(1);
        Assert.Equal(0, exp.PendingLevelUp);

        manager.upgradePool = new List<UpgradeData> { ScriptableObject.CreateInstance<UpgradeData>() };
        // Once card1 is gone the UI fails to open, and the game must stay unfrozen at time scale 1
        // and log the failure.
        ui.card1 = null;
        exp.AddExp(exp.expToNext);
        S.Play(1);
        Assert.Equal(0, exp.PendingLevelUp);
        Assert.False(ui.IsShowing);
        Assert.Equal(1f, Time.timeScale);
        Assert.Contains(S.Logs, l => l.StartsWith("[LevelUpManager] LevelUp UI를 열지 못했습니다"));
    }

    [Fact]
    public void NoCardsOpenWhilePauseOrQuitDialogIsUp()
    {
        S.Start();
        var ui = S.Find<LevelUpUI>();
        S.Click("Pause");
        S.P<PlayerExperience>().AddExp(10);
        S.Play(5);
        Assert.False(ui.IsShowing);
        S.Click("Quit");
        // Resume is clicked while the quit dialog is still up, and the queued card must keep
        // waiting until No closes that dialog.
        S.Click("Resume");
        S.Play(5);
        Assert.False(ui.IsShowing);
        S.Click("No");
        S.Play(1);
        Assert.True(ui.IsShowing);
    }

    [Fact]
    public void WeaponCardsNeedTheWeaponAndUnlocksItsAbsence()
    {
        S.Start();
        S.Quiet();
        var manager = S.Find<LevelUpManager>();
        // ToDictionary throws on a repeated key, so the scene's pool must hold at most one card
        // per type.
        var cards = manager.upgradePool.ToDictionary(c => c.type);
        var weapons = S.P<PlayerWeaponManager>();
        var ui = S.Find<LevelUpUI>();

        // Offers MaxHP plus the given card and counts the active buttons; 2 means the card passed
        // the filter and 1 means it was dropped. Clicking MaxHP afterwards closes the choice for
        // the next call.
        int Offered(UpgradeData.UpgradeType type)
        {
            S.LevelUpWith(cards[UpgradeData.UpgradeType.MaxHP], cards[type]);
            Button[] shown = { ui.card1, ui.card2, ui.card3 };
            // The MaxHP card is found by its label text, not by its slot.
            Button maxHp = shown.First(b => b.GetComponentInChildren<TMP_Text>().text == cards[UpgradeData.UpgradeType.MaxHP].displayName);
            int count = shown.Count(b => b.gameObject.activeSelf);
            S.Click(maxHp.name);
            return count;
        }

        // The gun's cards are offered from the start.
        Assert.Equal(2, Offered(UpgradeData.UpgradeType.GunDamage));
        Assert.Equal(2, Offered(UpgradeData.UpgradeType.GunCooldown));
        var table = new (MonoBehaviour weapon, UpgradeData.UpgradeType unlock, UpgradeData.UpgradeType[] upgrades)[]
        {
            (S.P<SpinningBlade>(), UpgradeData.UpgradeType.UnlockBlade, new[] { UpgradeData.UpgradeType.BladeDamage }),
            (S.P<SpikeRing>(), UpgradeData.UpgradeType.UnlockField, new[] { UpgradeData.UpgradeType.FieldDamage, UpgradeData.UpgradeType.FieldRange }),
            (S.P<BoomerangWeapon>(), UpgradeData.UpgradeType.UnlockBoomerang, new[] { UpgradeData.UpgradeType.BoomerangDamage }),
        };
        // Before a weapon is added, its unlock card is offered and its upgrade cards are not.
        // After AddWeapon these results are reversed.
        foreach (var (weapon, unlock, upgrades) in table)
        {
            Assert.Equal(2, Offered(unlock));
            Assert.All(upgrades, u => Assert.Equal(1, Offered(u)));
            weapons.AddWeapon(weapon);
            Assert.Equal(1, Offered(unlock));
            Assert.All(upgrades, u => Assert.Equal(2, Offered(u)));
        }
    }

    [Fact]
    public void SpawnerPicksByWeightAndKeepsToTheCap()
    {
        S.Start();
        S.Quiet();
        var spawner = S.Find<EnemySpawner>();
        // Passes when the first entry wins between 2850 and 3150 of 4000 picks, which is about 71
        // to 79 percent.
        int slimes = Enumerable.Range(0, 4000).Count(_ => spawner.PickEnemyPrefab() == spawner.weightedEnemyPrefabs[0].prefab);
        Assert.InRange(slimes, 2850, 3150);
        // A weight of zero excludes that entry, so only the second one is ever picked.
        spawner.weightedEnemyPrefabs[0].weight = 0f;
        Assert.All(Enumerable.Range(0, 50), _ => Assert.Same(spawner.weightedEnemyPrefabs[1].prefab, spawner.PickEnemyPrefab()));
        spawner.weightedEnemyPrefabs[1].prefab = null;
        // With the remaining entry's prefab set to null, the pick falls back to enemyPrefab.
        Assert.Same(spawner.enemyPrefab, spawner.PickEnemyPrefab());

        var wave = S.Find<WaveManager>();
        // The cap is 2 and the interval is 0.1. S.Start turned the spawner off, so it is turned
        // back on here, and the player's hp of 1000 keeps the run going for all 120 frames.
        wave.baseMaxEnemies = wave.maxMaxEnemies = 2;
        wave.baseSpawnInterval = wave.minSpawnInterval = 0.1f;
        S.P<PlayerHealth>().hp = 1000;
        spawner.enabled = true;
        S.Play(120);
        Assert.Equal(2, S.All<EnemyHealth>().Length);
    }

    [Fact]
    public void WaveValuesFollowTheMinutesPlayed()
    {
        S.Start();
        var wave = S.Find<WaveManager>();
        // At 120 seconds, or two minutes, the boss hp multiplier of 7.8 is six times the normal
        // 1.3.
        SetClock(120f);
        Assert.Equal(1.9f, wave.GetSpawnInterval(99f), 3);
        Assert.Equal(13, wave.GetMaxEnemies(99));
        Assert.Equal(1.3f, wave.GetEnemyHpMultiplier(false), 4);
        Assert.Equal(7.8f, wave.GetEnemyHpMultiplier(true), 4);
        Assert.Equal(1.1f * 0.9f, wave.GetEnemySpeedMultiplier(true), 4);
        // At 1200 seconds both the interval and the cap have reached their limits.
        SetClock(1200f);
        Assert.Equal(wave.minSpawnInterval, wave.GetSpawnInterval(99f));
        Assert.Equal(wave.maxMaxEnemies, wave.GetMaxEnemies(99));

        // Applied at spawn, speed keeps its floor.
        SetClock(60f);
        // At one minute, a rate of -5 per minute would make the speed negative; ApplyWaveModifiers
        // must clamp the foe's 0.5 to the 0.1 floor.
        wave.speedMultiplierPerMinute = -5f;
        EnemyHealth foe = S.Foe(5f, 5f, 0.5f);
        S.Find<EnemySpawner>().ApplyWaveModifiers(foe.gameObject, false);
        Assert.Equal(0.1f, foe.GetComponent<EnemyChase>().speed);
    }

    [Fact]
    public void BossSlotsAndPortals()
    {
        S.Start();
        S.Quiet();
        S.P<PlayerHealth>().hp = 1000;
        var wave = S.Find<WaveManager>();
        var spawner = S.Find<EnemySpawner>();

        // A missing prefab still uses up its slot.
        GameObject slime = spawner.enemyPrefab;
        // All three prefabs are cleared, so nothing can fill the boss slot. The 0.2 slot passes
        // with a single log line and no boss.
        wave.bossPrefab = spawner.bossPrefab = spawner.enemyPrefab = null;
        wave.bossSpawnTimes = new[] { 0.2f, 0.5f, 100f };
        S.Play(20);
        Assert.False(wave.IsBossAlive);
        Assert.Single(S.Logs, l => l.Contains("Boss prefab is not assigned"));

        // A prefab without BossEnemy gets one; its defeat drops one portal only.
        wave.bossPrefab = slime;
        S.Play(20);
        Assert.True(wave.IsBossAlive);
        Assert.InRange(wave.TimeUntilNextBoss, 99f, 99.5f);
        // The 1000 damage kills the boss, and exactly one portal must appear.
        wave.ActiveBoss.enemyHealth.TakeDamage(1000, Vector2.up);
        Assert.Single(S.All<StagePortal>());

        S.Start("Stage2");
        S.Quiet();
        S.P<PlayerHealth>().hp = 1000;
        wave = S.Find<WaveManager>();
        wave.bossSpawnTimes = new[] { 0.2f };
        S.Play(20);
        wave.ActiveBoss.enemyHealth.TakeDamage(1000, Vector2.up);
        // In Stage2 the boss portal leads back to SampleScene.
        Assert.Equal("SampleScene", Assert.Single(S.All<StagePortal>()).targetSceneName);
    }

    [Fact]
    public void GameOverStatsAndAPauseClosedAfterDeathKeepsTheGameFrozen()
    {
        S.Start();
        S.Play(1);
        for (int i = 0; i < 3; i++) RunStatsTracker.Instance.RegisterEnemyKill();
        // 125.7 seconds shows as 02:05, with the fraction dropped, next to the 3 kills registered
        // above.
        SetClock(125.7f);
        S.P<PlayerHealth>().TakeDamage(100);
        Assert.Equal("생존 시간 02:05\n처치 3", S.All<TMP_Text>().Single(t => t.name == "RunStats").text);
        S.Click("Pause");
        // Closing the pause menu after death must not restore the time scale. The clock stays
        // still for 30 frames and the game-over panel stays up.
        S.Click("Resume");
        Assert.Equal(0f, Time.timeScale);
        float clock = S.Elapsed;
        S.Play(30);
        Assert.Equal(clock, S.Elapsed);
        Assert.True(S.Find<GameOverUI>().IsPanelVisible);
    }

    [Fact]
    public void HitStopIsDroppedForAnInactiveRunner()
    {
        S.Start();
        var runner = S.Find<LevelUpManager>();
        runner.gameObject.SetActive(false);
        // A request whose runner is inactive is ignored, so the game is not frozen.
        HitStop.Request(runner);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ExpPickupRadiusHasAFloorAndFollowsTheMultiplier()
    {
        S.Start();
        GameObject prefab = S.Find<EnemySpawner>().enemyPrefab.GetComponent<EnemyHealth>().expPrefab;
        Exp orb = Object.Instantiate(prefab, new Vector3(9f, 9f, 0f), Quaternion.identity).GetComponent<Exp>();
        var col = orb.GetComponent<CircleCollider2D>();
        var exp = S.P<PlayerExperience>();
        orb.pickupRadius = 0.01f;
        orb.ApplyPickupRadiusFromPlayer();
        // A radius of 0.01 is raised to the 0.05 floor.
        Assert.Equal(0.05f, col.radius);
        orb.pickupRadius = 2f;
        exp.expPickupRadiusMultiplier = 0.005f;
        orb.ApplyPickupRadiusFromPlayer();
        // 2 × 0.005 would be 0.01, yet the collider keeps 2, so a multiplier this small does not
        // scale the radius down.
        Assert.Equal(2f, col.radius);
    }

    [Fact]
    public void QuitDialogGivesBackTheScaleItFound()
    {
        S.Start();
        var quit = QuitConfirmController.Instance;
        quit.Open();
        Assert.Equal(0f, Time.timeScale);
        quit.Cancel();
        // Cancel restores the 1 that Open found when it set the scale to 0.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(quit.IsOpen);
    }

    [Fact]
    public void BulletHitsOnlyTheFirstFoeOnTheEnemyLayer()
    {
        S.Start();
        // Melee damage is zeroed so only gun bullets can hurt the foes.
        S.P<PlayerCombat>().damage = 0;
        EnemyHealth first = S.Foe(3f, 0f), second = S.Foe(3f, 0f); // both entered in one physics step
        EnemyHealth wrongLayer = S.Foe(0f, 2f);
        wrongLayer.gameObject.layer = 0;
        wrongLayer.transform.position = new Vector3(0f, 50f, 0f);
        S.Play(1);
        // The layer-0 foe now stands on the bullets' path; it must keep its 3 HP.
        wrongLayer.transform.position = new Vector3(1.5f, 0f, 0f);
        S.Play(30);
        Assert.Equal(3, wrongLayer.CurrentHP);
        // Both foes start at 3 HP, so a sum of 5 means exactly one point landed on one of them.
        Assert.Equal(5, first.CurrentHP + second.CurrentHP);
    }
}

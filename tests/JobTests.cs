/*
 * Xunit facts, one for each gameplay feature from movement and weapons to stage portals, menus and
 * branding settings. Each fact begins with S.Start, then mixes S.Play calls (some given KeyCodes),
 * S.Click on named buttons and direct calls such as TakeDamage or AddWeapon. It asserts on
 * positions, HP, Time.timeScale, UI text and the active scene name. A destroyed object is
 * recognised by comparing it with null, as with Unity objects. Static state such as Time.timeScale
 * and the PlayerPrefs file outlives a fact, so J21 puts the stored volume back at its end.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job (../shared/JOBS.md), through the scenes the start program builds.</summary>
public class JobTests
{
    [Fact]
    public void J01_MoveAndDash()
    {
        S.Start();
        var controller = S.P<PlayerControllerTopDown>();
        S.Play(60, KeyCode.D);
        Assert.InRange(S.Player.transform.position.x, 5.3f, 5.6f);
        Vector2 before = S.Player.transform.position;
        S.Play(60, KeyCode.W, KeyCode.LeftArrow);
        // W plus LeftArrow must cover the same 5.3 to 5.6 units as the straight run to the right,
        // so a diagonal is normalised: without that it would be about 1.41 times longer, roughly
        // 7.5 to 7.9.
        Assert.InRange(((Vector2)S.Player.transform.position - before).magnitude, 5.3f, 5.6f);

        S.Play(1);
        // Only LeftShift is passed, so no direction key is held when the dash starts, and its
        // displacement (dx < -0.5, dy > 0.5) must come from the remembered up-left move.
        S.Play(2, KeyCode.LeftShift);
        Assert.True(controller.IsDashing);
        before = S.Player.transform.position;
        S.Play(12);
        Assert.False(controller.IsDashing);
        Vector2 dash = (Vector2)S.Player.transform.position - before;
        Assert.True(dash.x < -0.5f && dash.y > 0.5f, "dash follows the last move direction");
        S.Play(2, KeyCode.LeftShift);
        Assert.False(controller.IsDashing); // cooldown

        before = S.Player.transform.position;
        // Knockback of 6 to the right must move the player more than 0.5 units, and once it has
        // played out the body's linearVelocity must be exactly zero, with nothing left over.
        controller.AddKnockback(Vector2.right, 6f);
        S.Play(40);
        Assert.True(S.Player.transform.position.x - before.x > 0.5f);
        Assert.Equal(Vector2.zero, S.P<Rigidbody2D>().linearVelocity);
    }

    [Fact]
    public void J02_FoesSpawn()
    {
        S.Start(foes: true);
        var wave = S.Find<WaveManager>();
        // At 600 per minute the HP multiplier is already large at the first spawn, so the
        // assertion below can require more than 3 × 5 = 15 max HP.
        wave.hpMultiplierPerMinute = 600f;
        S.Play(50);
        Assert.Empty(S.All<EnemyHealth>());
        S.Play(15);
        EnemyHealth foe = Assert.Single(S.All<EnemyHealth>());
        var spawner = S.Find<EnemySpawner>();
        // Forty fresh spawn positions and the real foe's position must each lie outside a view 10
        // units tall at 16:9, meaning |x| > 16/9 × 5 ≈ 8.89 or |y| > 5.
        Assert.All(Enumerable.Range(0, 40).Select(_ => spawner.GetSpawnPosition()).Append(foe.transform.position),
            p => Assert.True(Mathf.Abs(p.x) > 16f / 9f * 5f || Mathf.Abs(p.y) > 5f, $"{p} spawned inside the camera view"));
        Assert.True(foe.maxHP > 3 * 5, "wave HP multiplier applied at spawn");
        S.Play(150);
        Assert.Equal(2, S.All<EnemyHealth>().Length);
    }

    [Fact]
    public void J03_FoesChaseAndBite()
    {
        S.Start();
        S.Quiet();
        var hp = S.P<PlayerHealth>();
        EnemyHealth foe = S.Foe(4f, 0f, 3.2f);
        var chase = foe.GetComponent<EnemyChase>();
        SpriteRenderer body = foe.GetComponent<SpriteRenderer>();
        // With stopDistance 2 the foe at (4, 0) must stop just short of the player, between 1.9
        // and 2 units away.
        chase.stopDistance = 2f;
        S.Play(60);
        Assert.InRange(Vector2.Distance(foe.transform.position, S.Player.transform.position), 1.9f, 2f);
        chase.stopDistance = 0.6f;
        int frames = 0;
        while (body.color != chase.telegraphColor && frames++ < 120) S.Play(1);
        Assert.True(frames < 120, "the foe reached the player and telegraphed");
        S.Play(30, KeyCode.A);
        Assert.Equal(10, hp.hp); // walked out of reach during the wind-up: no bite
        // A 2 second touchCooldown widens the gap between bites, which must be at least 140 calls,
        // cooldown plus wind-up.
        chase.touchCooldown = 2f;
        while (hp.hp == 10 && frames++ < 300) S.Play(1);
        Assert.Equal(9, hp.hp);
        Assert.True(chase.attackVfx.gameObject.activeSelf);
        // frames keeps counting across all three loops, so frames - bitten counts the calls from
        // the first bite to the second.
        int bitten = frames;
        while (hp.hp == 9 && frames++ < 600) S.Play(1);
        Assert.Equal(8, hp.hp);
        Assert.True(frames - bitten >= 140, "touch cooldown plus wind-up between bites");
    }

    [Fact]
    public void J04_FoesTakeHitsAndDie()
    {
        S.Start();
        S.Quiet();
        EnemyHealth foe = S.Foe(3f, 3f);
        int died = 0;
        foe.Died += _ => died++;
        // 1 damage from 3 HP leaves 2, so the HP bar fill must be 2/3 ≈ 0.667, compared to three
        // decimal places.
        foe.TakeDamage(1, Vector2.right);
        Assert.Equal(2, foe.CurrentHP);
        Assert.Equal(2f / 3f, foe.hpFillImage.fillAmount, 3);
        Assert.Equal(foe.flashColor, foe.GetComponent<SpriteRenderer>().color);
        Assert.True(foe.GetComponent<Rigidbody2D>().linearVelocity.x > 0f);
        HitEffect fx = Assert.Single(S.All<HitEffect>());
        Assert.Single(fx.gameObject.GetComponents<SpriteRenderer>());
        S.Play(20);
        Assert.True(fx == null, "the hit effect removes itself");
        Assert.Equal(Color.white, foe.GetComponent<SpriteRenderer>().color);

        Vector3 at = foe.transform.position;
        // The first 5 already kills the foe at 2 HP. The second lands on a dead foe and must
        // neither raise Died nor count a kill again, so both counts below are 1.
        foe.TakeDamage(5, Vector2.right);
        foe.TakeDamage(5, Vector2.right);
        Assert.Equal(1, died);
        Assert.Equal(1, RunStatsTracker.Instance.KillCount);
        // The exp orb drops exactly where the foe stood when it died, while the foe object itself
        // is gone only after one more S.Play.
        Assert.Equal(at, Assert.Single(S.All<Exp>()).transform.position);
        S.Play(1);
        Assert.True(foe == null);
    }

    [Fact]
    public void J05_ExpOrbPickup()
    {
        S.Start();
        var exp = S.P<PlayerExperience>();
        // The orb 3 units to the right stays uncollected while no key is passed, and moving right
        // must collect it for exactly 1 exp and destroy it.
        GameObject orb = Object.Instantiate(S.Find<EnemySpawner>().enemyPrefab.GetComponent<EnemyHealth>().expPrefab, new Vector3(3f, 0f, 0f), Quaternion.identity);
        S.Play(5);
        Assert.Equal(0, exp.currentExp);
        S.Play(30, KeyCode.D);
        Assert.Equal(1, exp.currentExp);
        Assert.True(orb == null);
    }

    [Fact]
    public void J06_LevelUpCards()
    {
        S.Start();
        var exp = S.P<PlayerExperience>();
        var ui = S.Find<LevelUpUI>();
        // 22 exp covers two level-ups, since J23 shows that 5 exp fills half the bar, so the first
        // level costs 10. The two choices open one after the other, leaving PendingLevelUp at 1
        // after the first card and 0 after the second.
        exp.AddExp(22);
        S.Play(1);
        Assert.True(ui.IsShowing);
        Assert.Equal(0f, Time.timeScale);
        // While the cards show, timeScale is 0, so S.Elapsed must stay at clock through S.Play(30)
        // and the WaveManager must not be running.
        float clock = S.Elapsed;
        S.Play(30);
        Assert.Equal(clock, S.Elapsed);
        Assert.False(S.Find<WaveManager>().IsRunning);
        string[] names = { ui.card1Name.text, ui.card2Name.text, ui.card3Name.text };
        Assert.Equal(3, names.Distinct().Count());
        Assert.All(names, n => Assert.False(string.IsNullOrEmpty(n)));

        S.Click("Card1");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, exp.PendingLevelUp);
        S.Play(1);
        Assert.True(ui.IsShowing, "the second pending level-up opens next");
        S.Click("Card2");
        S.Play(5);
        Assert.False(ui.IsShowing);
        Assert.Equal(0, exp.PendingLevelUp);
        Assert.True(S.Elapsed > clock);
    }

    [Fact]
    public void J07_EachUpgradeChangesWhatItNames()
    {
        S.Start();
        S.Quiet();
        var manager = S.Find<LevelUpManager>();
        // ToDictionary throws if two cards share a type, and Choose throws KeyNotFoundException
        // for a type missing from the pool, so the pool needs exactly one card for each type used
        // below.
        var cards = manager.upgradePool.ToDictionary(c => c.type);
        var exp = S.P<PlayerExperience>();
        var health = S.P<PlayerHealth>();
        var controller = S.P<PlayerControllerTopDown>();
        var gun = S.P<PlayerGun>();
        var blade = S.P<SpinningBlade>();
        var field = S.P<SpikeRing>();
        var boomerang = S.P<BoomerangWeapon>();
        var weapons = S.P<PlayerWeaponManager>();
        // The orb at (20, 20) is far from the player and is never collected. It serves to check
        // that the pickup radius upgrade also grows orb colliders: 2.5 × 1.25 = 3.125.
        GameObject orb = Object.Instantiate(S.Find<EnemySpawner>().enemyPrefab.GetComponent<EnemyHealth>().expPrefab, new Vector3(20f, 20f, 0f), Quaternion.identity);

        void Choose(UpgradeData.UpgradeType type)
        {
            S.LevelUpWith(cards[type]);
            S.Click("Card1");
            S.Play(1);
        }

        Choose(UpgradeData.UpgradeType.MaxHP);
        // MaxHP raises both the cap and the current HP, from 10 to 15.
        Assert.Equal((15, 15), (health.maxHP, health.hp));
        Choose(UpgradeData.UpgradeType.MoveSpeed);
        Assert.Equal(6f, controller.moveSpeed, 3);
        Choose(UpgradeData.UpgradeType.GunDamage);
        Assert.Equal(1, gun.bulletDamage);
        Choose(UpgradeData.UpgradeType.GunCooldown);
        Assert.Equal(0.5f, gun.shootCooldown, 3);
        Choose(UpgradeData.UpgradeType.UnlockBlade);
        Assert.True(weapons.HasWeapon<SpinningBlade>() && blade.bladeVisual.GetComponent<SpriteRenderer>().enabled);
        Choose(UpgradeData.UpgradeType.BladeDamage);
        Assert.Equal(2, blade.damage);
        Choose(UpgradeData.UpgradeType.UnlockField);
        Assert.True(weapons.HasWeapon<SpikeRing>() && field.ringVisual.GetComponent<SpriteRenderer>().enabled);
        Choose(UpgradeData.UpgradeType.FieldDamage);
        Assert.Equal(2, field.damage);
        Choose(UpgradeData.UpgradeType.FieldRange);
        Assert.Equal(2.2f, field.outerRadius, 3);
        Choose(UpgradeData.UpgradeType.UnlockBoomerang);
        Assert.True(weapons.HasWeapon<BoomerangWeapon>());
        // This is read before the upgrade so the check holds whatever damage the unlocked
        // boomerang starts with: BoomerangDamage must add exactly 1.
        int boomerangDamage = boomerang.boomerangDamage;
        Choose(UpgradeData.UpgradeType.BoomerangDamage);
        Assert.Equal(boomerangDamage + 1, boomerang.boomerangDamage);
        Choose(UpgradeData.UpgradeType.DashCooldown);
        Assert.Equal(0.5f, controller.dashCooldown, 3);
        Choose(UpgradeData.UpgradeType.ExpPickupRadius);
        Assert.Equal(1.25f, exp.expPickupRadiusMultiplier, 3);
        Assert.Equal(2.5f * 1.25f, orb.GetComponent<CircleCollider2D>().radius, 3);
    }

    [Fact]
    public void J08_WeaponSlots()
    {
        S.Start();
        var weapons = S.P<PlayerWeaponManager>();
        S.Play(10, KeyCode.A);
        Assert.Equal(Vector2.left, S.P<PlayerCombat>().lastMoveDir);
        // PlayerCombat is refused. After three accepted weapons five slots are filled, so two were
        // filled at the start, and the sixth weapon is refused as well.
        Assert.False(weapons.AddWeapon(S.P<PlayerCombat>()));
        Assert.True(weapons.AddWeapon(S.P<SpinningBlade>()));
        Assert.True(weapons.AddWeapon(S.P<SpikeRing>()));
        Assert.True(weapons.AddWeapon(S.P<BoomerangWeapon>()));
        var sixth = new GameObject("Extra").AddComponent<SpinningBlade>();
        Assert.False(weapons.AddWeapon(sixth));
        Assert.Equal(5, weapons.weaponSlots.Count(w => w != null));
    }

    [Fact]
    public void J09_MeleeSwing()
    {
        S.Start();
        // With bullets doing 0 damage, only the melee swing can hurt the foe 1.3 units below. It
        // lands one hit by S.Play(10), none over the next 30 and another within 15 more, so swings
        // are spaced out.
        S.P<PlayerGun>().bulletDamage = 0;
        EnemyHealth foe = S.Foe(0f, -1.3f);
        S.Play(10);
        Assert.Equal(2, foe.CurrentHP);
        S.Play(30);
        Assert.Equal(2, foe.CurrentHP);
        S.Play(15);
        Assert.Equal(1, foe.CurrentHP);
        Assert.False(S.P<PlayerCombat>().attackVfx.gameObject.activeSelf);
    }

    [Fact]
    public void J10_Gun()
    {
        S.Start();
        // Melee damage is 0, so every HP loss in this fact comes from bullets.
        S.P<PlayerCombat>().damage = 0;
        EnemyHealth far = S.Foe(9f, 0f);
        S.Play(5);
        Assert.Empty(S.All<Bullet>()); // outside targetRange
        // The new foes are 5, 4 and 6 units away and far is at 9, so the single bullet must hit
        // the nearest, foe at (-4, 0), giving (3, 2, 3, 3).
        EnemyHealth mid = S.Foe(0f, 5f), foe = S.Foe(-4f, 0f), last = S.Foe(0f, -6f);
        S.Play(1);
        Bullet bullet = Assert.Single(S.All<Bullet>());
        S.Play(30);
        Assert.True(bullet == null);
        Assert.Equal((3, 2, 3, 3), (far.CurrentHP, foe.CurrentHP, mid.CurrentHP, last.CurrentHP));
        // With mid and last at 70 and far at 60, foe becomes the only target once it returns to
        // (5, 0).
        mid.transform.position = last.transform.position = new Vector3(0f, 70f, 0f);

        foe.transform.position = new Vector3(0f, 50f, 0f);
        far.transform.position = new Vector3(0f, 60f, 0f);
        S.Play(5);
        foe.transform.position = new Vector3(5f, 0f, 0f);
        S.Play(9);
        bullet = Assert.Single(S.All<Bullet>());
        // Pulling the target away while the bullet is in flight makes it miss. The miss still
        // exists after S.Play(60), is gone after 40 more, and foe keeps 2 HP.
        foe.transform.position = new Vector3(0f, 50f, 0f);
        S.Play(60);
        Assert.True(bullet != null, "a miss flies on");
        S.Play(40);
        Assert.True(bullet == null, "a miss expires");
        Assert.Equal(2, foe.CurrentHP);
    }

    [Fact]
    public void J11_SpinningBlade()
    {
        S.Start();
        S.Quiet();
        var blade = S.P<SpinningBlade>();
        EnemyHealth foe = S.Foe(1.3f, 0f);
        // 100 HP lets the blade's passes be counted without killing the foe, which sits 1.3 units
        // out, the distance the blade visual keeps from the player.
        foe.SetMaxHP(100);
        S.Play(30);
        Assert.Equal(100, foe.CurrentHP);
        S.P<PlayerWeaponManager>().AddWeapon(blade);
        S.Play(120);
        Assert.InRange(100 - foe.CurrentHP, 2, 4); // two passes, in reach about hitInterval each
        Assert.Equal(1.3f, Vector2.Distance(blade.bladeVisual.position, S.Player.transform.position), 2);
        blade.damage = 2;
        S.Play(1);
        Assert.Equal(blade.maxScale, blade.bladeVisual.localScale.x, 3);
    }

    [Fact]
    public void J12_SpikeField()
    {
        S.Start();
        S.Quiet();
        var field = S.P<SpikeRing>();
        EnemyHealth inside = S.Foe(1f, 0f), outside = S.Foe(0f, 2f); // its collider reaches in, its centre not
        S.Play(1);
        Assert.False(field.ringVisual.GetComponent<SpriteRenderer>().enabled);
        S.P<PlayerWeaponManager>().AddWeapon(field);
        Assert.True(field.ringVisual.GetComponent<SpriteRenderer>().enabled);
        S.Play(1);
        Assert.Equal((2, 3), (inside.CurrentHP, outside.CurrentHP));
        S.Play(30);
        Assert.Equal(2, inside.CurrentHP);
        S.Play(10);
        Assert.Equal(1, inside.CurrentHP);
        // The ring visual's scale is a diameter: outerRadius × visualRadiusMultiplier × 2.
        Assert.Equal(field.outerRadius * field.visualRadiusMultiplier * 2f, field.ringVisual.localScale.x, 3);
    }

    [Fact]
    public void J13_Boomerang()
    {
        S.Start();
        S.Quiet();
        var boomerang = S.P<BoomerangWeapon>();
        // No key is passed and the foe is 2.5 units below, so reaching y < -2 shows the default
        // move direction points down.
        EnemyHealth foe = S.Foe(0f, -2.5f);
        S.P<PlayerWeaponManager>().AddWeapon(boomerang);
        S.Play(30);
        Assert.True(boomerang.visual.position.y < -2f, "thrown along the move direction");
        Assert.Equal(3 - boomerang.boomerangDamage, foe.CurrentHP);
        S.Play(40);
        Assert.Equal(3 - boomerang.boomerangDamage, foe.CurrentHP);
        // HP is unchanged even after the boomerang is back at the player (distance 0), so one
        // throw hits this foe only once.
        Assert.Equal(0f, Vector2.Distance(boomerang.visual.position, S.Player.transform.position), 2);
        S.Play(100);
        Assert.True(foe == null, "the next throw hits it again");
    }

    [Fact]
    public void J14_PlayerHurtAndDeath()
    {
        S.Start();
        var health = S.P<PlayerHealth>();
        // The second hit comes at once and falls inside the invincibility window: 10 - 3 = 7, not
        // 4.
        health.TakeDamage(3, Vector2.right);
        health.TakeDamage(3, Vector2.right);
        Assert.Equal(7, health.hp);
        Assert.Equal(health.flashColor, S.Player.GetComponent<SpriteRenderer>().color);
        Assert.Single(S.All<HitEffect>());
        S.Play(10);
        Assert.True(S.Player.transform.position.x > 0.2f, "knocked back");
        S.Play(14);
        health.TakeDamage(1);
        Assert.Equal(7, health.hp); // still inside invincibleTime
        // Still invincible after S.Play(10) and S.Play(14), open to damage again after 8 more, so
        // invincibleTime ends between those points.
        S.Play(8);
        health.TakeDamage(1);
        Assert.Equal(6, health.hp);

        S.Play(40);
        // 100 damage leaves HP at 0, not below it.
        health.TakeDamage(100);
        Assert.Equal(0, health.hp);
        Assert.Equal(health.deathBodyColor, S.Player.GetComponent<SpriteRenderer>().color);
        var fx = S.Find<PlayerDeathEffect>();
        Assert.True(fx.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.False(S.P<PlayerControllerTopDown>().enabled);
        Assert.False(S.P<CircleCollider2D>().enabled);
        Assert.False(S.P<PlayerGun>().enabled || S.P<PlayerCombat>().enabled);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(S.Find<GameOverUI>().IsPanelVisible);
        float clock = S.Elapsed;
        S.Play(45);
        Assert.Equal(clock, S.Elapsed);
        Assert.False(S.Find<WaveManager>().IsRunning);
        Assert.True(fx == null, "the death ring plays in unscaled time, then goes");
    }

    [Fact]
    public void J15_GameOverAndRestart()
    {
        S.Start();
        // 10 damage kills a 3 HP foe, giving the single kill that the stats text reports below.
        S.Foe(5f, 5f).TakeDamage(10, Vector2.up);
        S.Play(70);
        S.P<PlayerHealth>().TakeDamage(100);
        CanvasGroup panel = S.All<CanvasGroup>().Single(g => g.name == "GameOverPanel");
        S.Play(3);
        Assert.InRange(panel.alpha, 0.01f, 0.5f); // fading in
        S.Play(27);
        Assert.Equal(1f, panel.alpha);
        // The RunStats label holds the survival time 00:01 and the kill count 1, and the clock
        // stopped at the player's death.
        Assert.Equal("생존 시간 00:01\n처치 1", S.All<TMP_Text>().Single(t => t.name == "RunStats").text);

        // Restart must give back a fresh run: timeScale 1, kill count 0, panel hidden, 10 HP and a
        // clock under 0.1.
        S.Click("Restart");
        S.Play(1);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, RunStatsTracker.Instance.KillCount);
        Assert.False(S.Find<GameOverUI>().IsPanelVisible);
        Assert.Equal(10, S.P<PlayerHealth>().hp);
        Assert.True(S.Elapsed < 0.1f);
        S.Play(60, KeyCode.D);
        Assert.True(S.Player.transform.position.x > 5f, "running again");
        Assert.True(S.Elapsed > 0.9f);
        S.UseMenus();
    }

    [Fact]
    public void J16_RunClock()
    {
        S.Start();
        S.Play(130);
        Assert.Equal("00:02", S.All<TMP_Text>().Single(t => t.name == "TimeText").text);
        // While paused, TimeText must stay at 00:02 through S.Play(120).
        S.Click("Pause");
        S.Play(120);
        Assert.Equal("00:02", S.All<TMP_Text>().Single(t => t.name == "TimeText").text);
        S.Click("Resume");
        GameTimer timer = GameTimer.Instance;
        // GameTimer.Instance must be the same object after the Stage2 load and keep counting, from
        // 00:02 to 00:03.
        SceneManager.LoadScene("Stage2");
        S.Play(60);
        Assert.Same(timer, GameTimer.Instance);
        Assert.Equal("00:03", S.All<TMP_Text>().Single(t => t.name == "TimeText").text);
    }

    [Fact]
    public void J17_WavesAndBosses()
    {
        S.Start();
        S.Quiet();
        var wave = S.Find<WaveManager>();
        // Puts a single boss at 1 s, and 1000 HP keeps the player alive through the wait.
        wave.bossSpawnTimes = new[] { 1f };
        S.P<PlayerHealth>().hp = 1000;
        // Before the boss there are at most 10 foes and a 2.5 s spawn interval. While the boss
        // lives the cap halves to 5 and the interval grows about 1.8 times, to between 4.41 and
        // 4.5 s.
        Assert.Equal(10, wave.GetMaxEnemies(0));
        Assert.Equal(2.5f, wave.GetSpawnInterval(0f), 3);
        S.Play(65);
        Assert.True(wave.IsBossAlive);
        BossEnemy boss = wave.ActiveBoss;
        Assert.Equal("Boss", boss.bossName);
        // Boss HP is 4 times the boss HP multiplier, rounded to an int.
        Assert.Equal(Mathf.RoundToInt(4 * wave.GetEnemyHpMultiplier(true)), boss.enemyHealth.maxHP);
        Assert.Equal(5, wave.GetMaxEnemies(0));
        Assert.InRange(wave.GetSpawnInterval(0f), 2.45f * 1.8f, 2.5f * 1.8f);

        string defeated = null;
        wave.BossDefeated += n => defeated = n;
        boss.enemyHealth.TakeDamage(1000, Vector2.up);
        Assert.Equal("Boss", defeated);
        Assert.False(wave.IsBossAlive);
        // Exactly bossRewardDropCount exp orbs must carry bossRewardExpAmount each, and a single
        // portal leading to Stage2 must appear.
        Assert.Equal(wave.bossRewardDropCount, S.All<Exp>().Count(e => e.amount == wave.bossRewardExpAmount));
        Assert.Equal("Stage2", Assert.Single(S.All<StagePortal>()).targetSceneName);
    }

    [Fact]
    public void J18_WaveHud()
    {
        S.Start();
        S.Quiet();
        S.P<PlayerHealth>().hp = 1000;
        var wave = S.Find<WaveManager>();
        var ui = S.Find<WaveUI>();
        S.Play(1);
        // With bossSpawnTimes untouched, the countdown begins at 01:00.
        Assert.Equal("Next Boss: 01:00", ui.countdownText.text);
        wave.bossSpawnTimes = new[] { 0.5f };
        S.Play(30);
        Assert.Equal("Boss Active", ui.countdownText.text);
        Assert.Equal("Boss Incoming", ui.bossBannerText.text);
        Assert.Equal(1f, ui.bossBannerGroup.alpha);
        S.Play(90);
        Assert.True(ui.bossBannerGroup.alpha < 1f, "the banner fades after its hold");
        S.Play(30);
        Assert.Equal(0f, ui.bossBannerGroup.alpha);
        wave.ActiveBoss.enemyHealth.TakeDamage(1000, Vector2.up);
        S.Play(1);
        Assert.Equal("Boss Defeated", ui.bossBannerText.text);
        // Once the only boss in bossSpawnTimes is defeated, the countdown text is empty.
        Assert.Equal("", ui.countdownText.text);
    }

    [Fact]
    public void J19_StagePortal()
    {
        S.Start();
        S.Quiet();
        GameObject portal = S.Portal(0f, 3f);
        var box = portal.GetComponent<BoxCollider2D>();
        Assert.NotNull(portal.GetComponent<SpriteRenderer>().sprite);
        // The portal box is 0.48 × 1.05 = 0.504 wide.
        Assert.Equal(0.48f * 1.05f, box.size.x, 3);
        S.Foe(0f, 3f);
        S.Play(20);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name); // a foe in the portal loads nothing
        // The player moving up with W into the portal at (0, 3) must load Stage2.
        S.Play(60, KeyCode.W);
        Assert.Equal("Stage2", SceneManager.GetActiveScene().name);
        S.UseMenus();

        SceneManager.LoadScene("Stage2"); // queued, then dropped by the fresh start
        S.Start();
        S.Portal(0f, 0f);
        S.Play(3);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name); // the load waits transitionDelay
        S.Play(10);
        Assert.Equal("Stage2", SceneManager.GetActiveScene().name);

        S.Start();
        portal = S.Portal(0.5f, 0f);
        portal.GetComponent<StagePortal>().targetSceneName = "Stage9";
        // An unknown scene name must be refused with the logged message, and no load happens.
        S.Play(20);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
        Assert.Contains("[StagePortal] Scene 'Stage9' is not in Build Settings.", S.Logs);
    }

    [Fact]
    public void J20_Stage2Tuning()
    {
        S.Start();
        Assert.Equal("Boss", S.Find<WaveManager>().bossName);
        S.Portal(0f, 0f);
        S.Play(10);
        var spawner = S.Find<EnemySpawner>();
        var wave = S.Find<WaveManager>();
        // Entering Stage2 through the portal must apply its tuning: firstSpawnDelay 0.8,
        // maxEnemies 13, its own boss name and three boss times.
        Assert.Equal((0.8f, 13), (spawner.firstSpawnDelay, spawner.maxEnemies));
        Assert.Equal("Stage2 Boss", wave.bossName);
        Assert.Equal(new[] { 45f, 95f, 150f }, wave.bossSpawnTimes);

        S.Start("Stage2");
        Assert.Equal(12, S.Find<WaveManager>().baseMaxEnemies);
    }

    [Fact]
    public void J21_PauseMenu()
    {
        S.Start();
        S.Click("Pause");
        Assert.True(PauseMenuController.Instance.IsMenuOpen);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(S.Find<WaveManager>().IsRunning);
        S.Play(3, KeyCode.Escape);
        Assert.False(PauseMenuController.Instance.IsMenuOpen);
        Assert.Equal(1f, Time.timeScale);
        S.Click("Pause");
        S.Click("Resume");
        Assert.Equal(1f, Time.timeScale);

        S.Click("Pause");
        Assert.Null(Game.Slide("Volume", 0.3f));
        Assert.Equal(0.3f, AudioListener.volume, 3);
        // The 0.3 volume must come back after restarts even though AudioListener.volume was forced
        // to 1, so it is read from storage, and the slider shows it.
        S.Start();
        AudioListener.volume = 1f;
        S.Start();
        Assert.Equal(0.3f, AudioListener.volume, 3);
        S.Click("Pause");
        Assert.Equal(0.3f, S.All<Slider>().Single().value, 3);
        // Puts the stored volume back to 1 so later facts start at full volume.
        Game.Slide("Volume", 1f);
    }

    [Fact]
    public void J22_QuitDialog()
    {
        S.Start();
        S.Click("Pause");
        S.Click("Quit");
        var quit = QuitConfirmController.Instance;
        Assert.True(quit.IsOpen);
        TMP_Text message = S.All<TMP_Text>().Single(t => t.name == "Message");
        // Without a QuitConfirmSettings resource, the message uses TMP's default font asset.
        Assert.Same(TMP_Settings.defaultFontAsset, message.font);
        S.Click("No");
        Assert.False(quit.IsOpen);
        Assert.True(PauseMenuController.Instance.IsMenuOpen);
        Assert.Equal(0f, Time.timeScale);

        var settings = ScriptableObject.CreateInstance<QuitConfirmSettings>();
        settings.font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        // Once this asset is registered for Resources.Load under the name QuitConfirmSettings, its
        // font must be used when the dialog opens again.
        Host.Resource("QuitConfirmSettings", settings);
        S.Click("Quit");
        Assert.Same(settings.font, message.font);
        S.Click("Yes");
        // Host.QuitRequested is the flag that the stub's Application.Quit sets.
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void J23_HudBars()
    {
        S.Start();
        var hud = S.Find<PlayerHUD>();
        S.P<PlayerHealth>().TakeDamage(4);
        S.P<PlayerExperience>().AddExp(5);
        S.Play(1);
        // Losing 4 of 10 HP leaves a fill of 0.6. 5 exp fills half of the first level, 0.5, so the
        // bar colour must lie halfway from expLowColor to expHighColor.
        Assert.Equal(0.6f, hud.hpFill.fillAmount, 3);
        Assert.Equal(0.5f, hud.expFill.fillAmount, 3);
        Assert.Equal(Color.Lerp(hud.expLowColor, hud.expHighColor, 0.5f), hud.expFill.color);
    }

    [Fact]
    public void J24_FreezeDebugHud()
    {
        S.Start();
        S.Play(1);
        Assert.Empty(GUILayout.labels);
        // F3 turns the labels on and a second F3 clears them. Pausing while they show must log
        // exactly one timeScale change from 1 to 0.
        S.Play(1, KeyCode.F3);
        Assert.Contains("Time.timeScale = 1", GUILayout.labels);
        Assert.Contains("PendingLevelUp = 0", GUILayout.labels);
        S.Click("Pause");
        S.Play(10);
        Assert.Contains("LevelUpUI.IsShowing = False", GUILayout.labels);
        Assert.Single(S.Logs, l => l.StartsWith("[FreezeDebug] Time.timeScale 1 -> 0"));
        S.Play(1, KeyCode.F3);
        Assert.Empty(GUILayout.labels);
    }

    [Fact]
    public void J25_HitStop()
    {
        S.Start();
        var runner = S.Find<LevelUpManager>();
        Time.timeScale = 0.5f;
        // A stop starting from 0.5 sets 0.2, holds it through S.Play(5), and after 2 more returns
        // to the 0.5 it found, not to 1.
        HitStop.Request(runner, 0.1f, 0.2f);
        Assert.Equal(0.2f, Time.timeScale);
        S.Play(5);
        Assert.Equal(0.2f, Time.timeScale);
        S.Play(2);
        Assert.Equal(0.5f, Time.timeScale);

        // Overlapping stops put back the scale the first one found, once the last one ends.
        HitStop.Request(runner, 0.1f, 0.2f);
        S.Play(3);
        // The second request sets 0.1 and still holds it after S.Play(6). After 10 more both stops
        // are over and 0.5 is back.
        HitStop.Request(runner, 0.2f, 0.1f);
        S.Play(6);
        Assert.Equal(0.1f, Time.timeScale);
        S.Play(10);
        Assert.Equal(0.5f, Time.timeScale);

        // A level-up choice opened during a stop stays paused when the stop ends.
        HitStop.Request(runner, 0.1f, 0.2f);
        S.LevelUpWith(runner.upgradePool[0]);
        S.Play(10);
        Assert.Equal(0f, Time.timeScale);
        S.Click("Card1");
        // Picking the card sets timeScale to 1, not to the 0.5 in force before the stop.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void J26_BrandingSettings()
    {
        S.Start();
        // Instance stays null until an asset is registered under SplashBrandingSettings, and after
        // that it returns that same asset.
        Assert.Null(SplashBrandingSettings.Instance);
        var asset = ScriptableObject.CreateInstance<SplashBrandingSettings>();
        Host.Resource("SplashBrandingSettings", asset);
        Assert.Same(asset, SplashBrandingSettings.Instance);
    }
}

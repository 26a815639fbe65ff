// The host's part of the game: what the two scenes and the prefabs would hold in the editor, built in
// code from the classes in src/ and wired as the inspector would wire them.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds each scene's objects in code: templates are made once and cached in static fields, then
/// BuildStage creates the camera, player, managers and UI and wires their references to one another
/// and to the templates.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// Layer index for enemies; Register names index 6 "Enemy", so LayerMask.GetMask("Enemy") gives
    /// 1 &lt;&lt; 6 = 64, the mask handed to every weapon.
    /// </summary>
    public const int EnemyLayer = 6;

    /// <summary>
    /// _sprite doubles as the built flag: BuildPrefabs returns at once while it is set, so every
    /// scene load reuses the same prefabs and upgrade cards.
    /// </summary>
    static Sprite _sprite;
    static GameObject _hitEffect, _expOrb, _bullet, _slime, _brute, _boss, _toStage2, _toStage1;
    static List<UpgradeData> _upgrades;

    /// <summary>Both scenes in the build (SampleScene 0, Stage2 1) and the project's layer table.</summary>
    public static void Register()
    {
        // Names for indices 0 to 5, copied to the start of Host.Layers; index 3 stays null, an
        // unnamed layer.
        string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        builtIn.CopyTo(Host.Layers, 0);
        Host.Layers[EnemyLayer] = "Enemy";
        // Both names map to the same builder, so Stage2 starts with the same contents as
        // SampleScene.
        Host.RegisterScene("SampleScene", BuildStage);
        Host.RegisterScene("Stage2", BuildStage);
    }

    // ---------------- scenes ----------------

    static void BuildStage()
    {
        BuildPrefabs();
        // Relies on the layer names Register has filled in, which Game.Start does before booting.
        int enemyMask = LayerMask.GetMask("Enemy");

        GameObject cam = Obj("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        // z = -10 puts the camera in front of the sprites, which start at z = 0.
        cam.transform.position = new Vector3(0f, 0f, -10f);

        // ---- Player ----
        GameObject player = Obj("Player");
        player.tag = "Player";
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<CircleCollider2D>().radius = 0.4f;
        SpriteRenderer body = Sprite(player, new Color(0.3f, 0.6f, 1f));
        PlayerControllerTopDown controller = player.AddComponent<PlayerControllerTopDown>();

        PlayerHealth health = player.AddComponent<PlayerHealth>();
        health.flashRenderers = new[] { body };
        health.hitEffectPrefab = _hitEffect.GetComponent<HitEffect>();
        health.hpBarRoot = Obj("HPBar", player.transform).transform;
        health.hpFillImage = Obj("HP_Fill", health.hpBarRoot).AddComponent<Image>();

        PlayerExperience exp = player.AddComponent<PlayerExperience>();
        PlayerWeaponManager weapons = player.AddComponent<PlayerWeaponManager>();
        PlayerCombat combat = player.AddComponent<PlayerCombat>();
        combat.attackVfx = Obj("AttackVfx", player.transform).transform;
        combat.attackVfxSR = Sprite(combat.attackVfx.gameObject, new Color(1f, 1f, 1f, 0.8f));
        combat.enemyLayer = enemyMask;
        PlayerGun gun = player.AddComponent<PlayerGun>();
        gun.bulletPrefab = _bullet.GetComponent<Bullet>();
        weapons.controller = controller;
        // Five slots, the first two holding combat and gun, the other three null.
        weapons.weaponSlots = new MonoBehaviour[] { combat, gun, null, null, null };

        // Locked weapons: children of the player, in no slot until a card unlocks them.
        SpinningBlade blade = Obj("SpinningBlade", player.transform).AddComponent<SpinningBlade>();
        blade.enemyLayer = enemyMask;
        blade.bladeVisual = Obj("BladeVisual", blade.transform).transform;
        // Blade and boomerang sprites start disabled, while the spike ring's sprite below is left
        // enabled.
        Sprite(blade.bladeVisual.gameObject, Color.white).enabled = false;
        SpikeRing field = Obj("SpikeField", player.transform).AddComponent<SpikeRing>();
        field.enemyLayer = enemyMask;
        field.ringVisual = Obj("RingVisual", field.transform).transform;
        Sprite(field.ringVisual.gameObject, new Color(0.6f, 0.3f, 1f, 0.4f));
        BoomerangWeapon boomerang = Obj("Boomerang", player.transform).AddComponent<BoomerangWeapon>();
        boomerang.enemyLayer = enemyMask;
        boomerang.visual = Obj("BoomerangVisual", boomerang.transform).transform;
        Sprite(boomerang.visual.gameObject, new Color(1f, 0.8f, 0.3f)).enabled = false;

        // ---- Managers ----
        GameTimer timer = Obj("GameTimer").AddComponent<GameTimer>();
        // No reference is kept; other code reaches the tracker through RunStatsTracker.Instance.
        Obj("RunStatsTracker").AddComponent<RunStatsTracker>();

        EnemySpawner spawner = Obj("EnemySpawner").AddComponent<EnemySpawner>();
        WaveManager wave = Obj("WaveManager").AddComponent<WaveManager>();
        // Spawner and wave manager point at each other, and both are given the boss prefab.
        wave.enemySpawner = spawner;
        wave.gameTimer = timer;
        wave.bossPrefab = _boss;
        wave.stage1ToStage2PortalPrefab = _toStage2;
        wave.stage2ToStage1PortalPrefab = _toStage1;
        spawner.waveManager = wave;
        spawner.enemyPrefab = _slime;
        spawner.bossPrefab = _boss;
        // Weights 3 and 1 give slime and brute a 3:1 ratio of weight.
        spawner.weightedEnemyPrefabs = new[]
        {
            new WeightedEnemySpawn { prefab = _slime, weight = 3f },
            new WeightedEnemySpawn { prefab = _brute, weight = 1f },
        };

        LevelUpManager levelUp = Obj("LevelUpManager").AddComponent<LevelUpManager>();
        levelUp.playerExp = exp;
        // A new list per scene, so changes to one manager's pool leave the cached _upgrades list
        // intact; the UpgradeData objects themselves are shared.
        levelUp.upgradePool = new List<UpgradeData>(_upgrades);

        Obj("FreezeDebugHUD").AddComponent<PlayModeFreezeDebugHUD>().visible = false;

        // Persistent menus hold their own panels and buttons, each wired to its own object. After a
        // reload the new copies go with their buttons, and the kept ones still point at live objects.
        GameObject pauseRoot = Obj("PauseMenu");
        // Sorting orders put the quit dialog (600) above the pause menu (500), both above the main
        // Canvas, which keeps the default 0.
        pauseRoot.AddComponent<Canvas>().sortingOrder = 500;
        PauseMenuController pause = pauseRoot.AddComponent<PauseMenuController>();
        GameObject pausePanel = Panel(pauseRoot.transform, "PausePanel");
        Text(pausePanel.transform, "Title", "일시정지");
        Button(pausePanel.transform, "Resume", "계속하기", pause.ClosePause);
        Slider volume = UI(pausePanel.transform, "Volume").AddComponent<Slider>();
        // panel and volumeSlider are [SerializeField] private fields, so Set writes them by
        // reflection.
        Set(pause, "panel", pausePanel);
        Set(pause, "volumeSlider", volume);

        // The pause button sits on the menu root, not on the panel, so it stays visible while the
        // panel is hidden.
        Button(pauseRoot.transform, "Pause", "II", pause.OpenPause);

        GameObject quitRoot = Obj("QuitConfirm");
        quitRoot.AddComponent<Canvas>().sortingOrder = 600;
        QuitConfirmController quit = quitRoot.AddComponent<QuitConfirmController>();
        GameObject quitPanel = Panel(quitRoot.transform, "QuitPanel");
        Set(quit, "panel", quitPanel);
        Set(quit, "messageText", Text(quitPanel.transform, "Message", "게임을 종료하시겠습니까?"));
        Button(quitPanel.transform, "Yes", "예", quit.Confirm);
        Button(quitPanel.transform, "No", "아니요", quit.Cancel);
        // The pause panel's quit button is added only now, once the quit controller exists to
        // receive quit.Open.
        Button(pausePanel.transform, "Quit", "게임 종료", quit.Open);

        // ---- Canvas ----
        GameObject canvas = UI(null, "Canvas");
        canvas.AddComponent<Canvas>();

        PlayerHUD hud = UI(canvas.transform, "PlayerHUD").AddComponent<PlayerHUD>();
        hud.playerHealth = health;
        hud.playerExp = exp;
        hud.hpFill = UI(hud.transform, "HpFill").AddComponent<Image>();
        hud.expFill = UI(hud.transform, "ExpFill").AddComponent<Image>();

        GameTimerUI timerUI = UI(canvas.transform, "GameTimerUI").AddComponent<GameTimerUI>();
        timerUI.timer = timer;
        timerUI.timeText = Text(timerUI.transform, "TimeText", "00:00");

        WaveUI waveUI = UI(canvas.transform, "WaveUI").AddComponent<WaveUI>();
        waveUI.waveManager = wave;
        waveUI.countdownText = Text(waveUI.transform, "Countdown", "");
        waveUI.bossBannerText = Text(waveUI.transform, "BossBanner", "");
        // The CanvasGroup sits on the banner text's own object, so Game.Status finds both under
        // the one name BossBanner.
        waveUI.bossBannerGroup = waveUI.bossBannerText.gameObject.AddComponent<CanvasGroup>();

        LevelUpUI levelUpUI = UI(canvas.transform, "LevelUpUI").AddComponent<LevelUpUI>();
        levelUpUI.panel = Panel(levelUpUI.transform, "LevelUpPanel");
        // onClick is null here, so the cards start with no listener.
        levelUpUI.card1 = Button(levelUpUI.panel.transform, "Card1", "", null);
        levelUpUI.card2 = Button(levelUpUI.panel.transform, "Card2", "", null);
        levelUpUI.card3 = Button(levelUpUI.panel.transform, "Card3", "", null);
        // The first TMP_Text under each card is its Label child, made inside Button before Desc is
        // added below, so the name fields get the labels; includeInactive finds them even under a
        // hidden panel.
        levelUpUI.card1Name = levelUpUI.card1.GetComponentInChildren<TMP_Text>(true);
        levelUpUI.card2Name = levelUpUI.card2.GetComponentInChildren<TMP_Text>(true);
        levelUpUI.card3Name = levelUpUI.card3.GetComponentInChildren<TMP_Text>(true);
        levelUpUI.card1Desc = Text(levelUpUI.card1.transform, "Desc", "");
        levelUpUI.card2Desc = Text(levelUpUI.card2.transform, "Desc", "");
        levelUpUI.card3Desc = Text(levelUpUI.card3.transform, "Desc", "");
        levelUp.levelUpUI = levelUpUI;

        GameOverUI gameOver = UI(canvas.transform, "GameOverUI").AddComponent<GameOverUI>();
        GameObject gameOverPanel = Panel(gameOver.transform, "GameOverPanel");
        Text(gameOverPanel.transform, "Title", "GAME OVER");
        Set(gameOver, "panel", gameOverPanel);
        Set(gameOver, "runStatsText", Text(gameOverPanel.transform, "RunStats", ""));
        Button(gameOverPanel.transform, "Restart", "다시 시작", gameOver.Restart);
    }

    // ---------------- prefabs (assets, built once) ----------------

    static void BuildPrefabs()
    {
        if (_sprite != null) return;
        // Blank placeholder art: one white unit square.
        var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        for (int y = 0; y < 4; y++)
            for (int x = 0; x < 4; x++)
                tex.SetPixel(x, y, Color.white);
        // 4 pixels at 4 pixels per unit make a 1 x 1 unit square, pivoted at its center.
        _sprite = UnityEngine.Sprite.Create(tex, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 4f);

        _hitEffect = Host.Prefab("HitEffect");
        HitEffect hit = _hitEffect.AddComponent<HitEffect>();
        hit.circleSprite = Sprite(_hitEffect, Color.white);
        hit.sparkParticles = Obj("Sparks", _hitEffect.transform).AddComponent<ParticleSystem>();

        _expOrb = Host.Prefab("ExpOrb");
        // Orbs and bullets are triggers, so they report overlaps without pushing bodies.
        _expOrb.transform.localScale = Vector3.one * 0.3f;
        _expOrb.AddComponent<CircleCollider2D>().isTrigger = true;
        Sprite(_expOrb, new Color(0.4f, 1f, 0.5f));
        _expOrb.AddComponent<Exp>();

        _bullet = Host.Prefab("Bullet");
        _bullet.transform.localScale = Vector3.one * 0.25f;
        _bullet.AddComponent<CircleCollider2D>().isTrigger = true;
        Sprite(_bullet, Color.yellow);
        _bullet.AddComponent<Bullet>();

        // Arguments are name, color, scale, HP and chase speed: the brute has 6 HP at speed 2.2
        // against the slime's 3 at 3.2. The hit effect and orb must be built first, since Foe
        // links them.
        _slime = Foe("Slime", new Color(0.4f, 0.9f, 0.4f), 0.8f, 3, 3.2f);
        _brute = Foe("Brute", new Color(0.8f, 0.4f, 0.3f), 1.1f, 6, 2.2f);
        _boss = Foe("Boss", new Color(0.7f, 0.2f, 0.8f), 1.6f, 4, 2.6f);
        // The reference points at the prefab's own EnemyHealth; Instantiate remaps references
        // inside the copied tree, so each spawned boss links to its own copy.
        _boss.AddComponent<BossEnemy>().enemyHealth = _boss.GetComponent<EnemyHealth>();

        // Each portal targets the other scene by name, which must match a name given to
        // Host.RegisterScene.
        _toStage2 = Portal("PortalToStage2", "Stage2");
        _toStage1 = Portal("PortalToStage1", "SampleScene");

        // Cooldown cards carry -0.1 and unlock cards 0; the value is stored as given and read by
        // the upgrade code.
        _upgrades = new List<UpgradeData>
        {
            Card("MaxHP", UpgradeData.UpgradeType.MaxHP, "최대 체력 증가", "최대 체력 +5", 5f),
            Card("MoveSpeed", UpgradeData.UpgradeType.MoveSpeed, "이동 속도 증가", "이동 속도 +0.5", 0.5f),
            Card("GunDamage", UpgradeData.UpgradeType.GunDamage, "총 데미지 증가", "총알 데미지 +1", 1f),
            Card("GunCooldown", UpgradeData.UpgradeType.GunCooldown, "연사 속도 증가", "사격 쿨타임 -0.1초", -0.1f),
            Card("BladeDamage", UpgradeData.UpgradeType.BladeDamage, "블레이드 데미지 증가", "블레이드 데미지 +1", 1f),
            Card("FieldDamage", UpgradeData.UpgradeType.FieldDamage, "장판 데미지 증가", "스파이크 필드 데미지 +1", 1f),
            Card("FieldRange", UpgradeData.UpgradeType.FieldRange, "장판 범위 증가", "스파이크 필드 반경 +0.4", 0.4f),
            Card("BoomerangDamage", UpgradeData.UpgradeType.BoomerangDamage, "부메랑 데미지 증가", "부메랑 데미지 +1", 1f),
            Card("UnlockBlade", UpgradeData.UpgradeType.UnlockBlade, "스피닝 블레이드", "주위를 도는 칼날 해금", 0f),
            Card("UnlockField", UpgradeData.UpgradeType.UnlockField, "스파이크 필드", "주변 적에게 주기적 피해", 0f),
            Card("UnlockBoomerang", UpgradeData.UpgradeType.UnlockBoomerang, "부메랑", "던지면 되돌아오는 부메랑 해금", 0f),
            Card("DashCooldown", UpgradeData.UpgradeType.DashCooldown, "대쉬 쿨타임 감소", "대쉬 쿨타임 -0.1초", -0.1f),
            Card("ExpPickupRadius", UpgradeData.UpgradeType.ExpPickupRadius, "경험치 회수 범위", "회수 범위 +25%", 0.25f),
        };
    }

    static GameObject Foe(string name, Color color, float scale, int hp, float speed)
    {
        GameObject foe = Host.Prefab(name);
        // On EnemyLayer, so the weapons' enemy mask finds every foe.
        foe.layer = EnemyLayer;
        foe.transform.localScale = Vector3.one * scale;
        foe.AddComponent<Rigidbody2D>();
        // Radius 0.5 in local units, scaled with the object: 0.4 world units for a slime at scale
        // 0.8.
        foe.AddComponent<CircleCollider2D>().radius = 0.5f;
        SpriteRenderer body = Sprite(foe, color);

        EnemyChase chase = foe.AddComponent<EnemyChase>();
        chase.speed = speed;
        chase.attackVfx = Obj("AttackVfx", foe.transform).transform;
        chase.attackVfxSR = Sprite(chase.attackVfx.gameObject, new Color(1f, 0.5f, 0.2f));

        EnemyHealth health = foe.AddComponent<EnemyHealth>();
        health.maxHP = hp;
        health.renderers = new[] { body };
        health.hpBarRoot = Obj("HPBar", foe.transform).transform;
        health.hpFillImage = Obj("HP_Fill", health.hpBarRoot).AddComponent<Image>();
        health.hitEffectPrefab = _hitEffect.GetComponent<HitEffect>();
        health.expPrefab = _expOrb;
        return foe;
    }

    static GameObject Portal(string name, string target)
    {
        GameObject portal = Host.Prefab(name);
        portal.AddComponent<BoxCollider2D>().isTrigger = true;
        portal.AddComponent<StagePortal>().targetSceneName = target;
        return portal;
    }

    static UpgradeData Card(string id, UpgradeData.UpgradeType type, string displayName, string description, float value)
    {
        UpgradeData card = ScriptableObject.CreateInstance<UpgradeData>();
        // The asset name and the id are the same string.
        card.name = card.id = id;
        card.type = type;
        card.displayName = displayName;
        card.description = description;
        card.value = value;
        return card;
    }

    // ---------------- helpers ----------------

    static GameObject Obj(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the new object's default local position, rotation and
        // scale under the parent.
        go.transform.SetParent(parent, false);
        return go;
    }

    static SpriteRenderer Sprite(GameObject go, Color color)
    {
        // One renderer an object: one a RequireComponent already added gets the placeholder.
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>() ?? go.AddComponent<SpriteRenderer>();
        sr.sprite = _sprite;
        sr.color = color;
        return sr;
    }

    static GameObject UI(Transform parent, string name)
    {
        GameObject go = Obj(name);
        // Adding a RectTransform replaces the plain Transform (see GameObject.Attach); parenting
        // follows with the local defaults kept.
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return go;
    }

    static GameObject Panel(Transform parent, string name)
    {
        GameObject panel = UI(parent, name);
        // The Image is what Game.Status looks for to tell that the panel is shown.
        panel.AddComponent<Image>();
        return panel;
    }

    static TMP_Text Text(Transform parent, string name, string text)
    {
        TextMeshProUGUI t = UI(parent, name).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static Button Button(Transform parent, string name, string label, UnityAction onClick)
    {
        GameObject go = UI(parent, name);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        // The child is named Label; Game.Status and LevelUpUI read a card's text through this
        // first TMP_Text.
        Text(go.transform, "Label", label);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>Sets a [SerializeField] private field, as the inspector does.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}

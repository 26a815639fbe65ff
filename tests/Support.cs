using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The engine stand-in is global state: tests run one at a time, each from a fresh scene.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts scenes the way the start program does and reads the real objects back.</summary>
static class S
{
    public static readonly List<string> Logs = new List<string>();

    static S()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "topdown-tests-" + System.Environment.ProcessId + ".txt");
        File.Delete(PlayerPrefs.FilePath);
        Application.logMessageReceived += (text, stack, type) => Logs.Add(text);
    }

    /// <summary>A fresh scene; the spawner stays off unless foes are wanted.</summary>
    public static void Start(string scene = "SampleScene", bool foes = false)
    {
        Game.Start(scene);
        Logs.Clear();
        Find<EnemySpawner>().enabled = foes;
    }

    public static void Play(int frames, params KeyCode[] keys) => Game.Play(frames, keys);
    public static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();
    public static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    public static GameObject Player => GameObject.FindGameObjectWithTag("Player");
    public static T P<T>() => Player.GetComponentInChildren<T>(true);
    public static float Elapsed => GameTimer.Instance.Elapsed;

    /// <summary>A foe from the scene's own prefab, standing still unless given a speed.</summary>
    public static EnemyHealth Foe(float x, float y, float speed = 0f)
    {
        GameObject foe = Object.Instantiate(Find<EnemySpawner>().enemyPrefab, new Vector3(x, y, 0f), Quaternion.identity);
        foe.GetComponent<EnemyChase>().speed = speed;
        return foe.GetComponent<EnemyHealth>();
    }

    /// <summary>A portal to Stage2 from the scene's own prefab.</summary>
    public static GameObject Portal(float x, float y) =>
        Object.Instantiate(Find<WaveManager>().stage1ToStage2PortalPrefab, new Vector3(x, y, 0f), Quaternion.identity);

    /// <summary>The starting weapons still tick but deal no damage.</summary>
    public static void Quiet()
    {
        P<PlayerCombat>().damage = 0;
        P<PlayerGun>().bulletDamage = 0;
    }

    /// <summary>Sets the card pool and gains a level, so the frame played shows the choice.</summary>
    public static void LevelUpWith(params UpgradeData[] pool)
    {
        Find<LevelUpManager>().upgradePool = new List<UpgradeData>(pool);
        var exp = P<PlayerExperience>();
        exp.AddExp(exp.expToNext);
        Play(1);
    }

    public static void Click(string name) => Xunit.Assert.Null(Game.Click(name));

    /// <summary>Pause, Quit, No and Resume by their buttons, in whatever scene is up.</summary>
    public static void UseMenus()
    {
        Click("Pause");
        Click("Quit");
        Xunit.Assert.True(QuitConfirmController.Instance.IsOpen);
        Click("No");
        Click("Resume");
        Xunit.Assert.Equal(1f, Time.timeScale);
    }
}

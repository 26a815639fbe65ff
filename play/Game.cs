// The start program: builds the scenes (SceneBuilder), plays frames of 1/60 s from typed commands and
// prints what the screen would show as one status line after each command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the game from text: Start boots a scene, Execute turns each typed line into held keys
/// plus frames or a UI action, and Status reads the live objects back into one line.
/// </summary>
public static class Game
{
    public const int Seed = 20240601;

    /// <summary>A fresh run of the given scene, with Random seeded so the same input plays the same game.</summary>
    public static void Start(string scene)
    {
        SceneBuilder.Register();
        // Seeding comes before Host.Boot so that random draws made while the scene starts up
        // already come from the fixed sequence.
        UnityEngine.Random.InitState(Seed);
        Host.Boot(scene);
    }

    /// <summary>Runs frames holding the given keys (none: hands off).</summary>
    public static void Play(int frames, params KeyCode[] keys)
    {
        // Clearing first releases the keys of the previous command, so Play(30, KeyCode.W)
        // followed by Play(30) walks for 30 frames and then stands for 30.
        Host.Held.Clear();
        Host.Held.UnionWith(keys);
        Host.Run(frames);
    }

    /// <summary>Clicks the active Button named name; returns what went wrong, or null.</summary>
    public static string Click(string name)
    {
        // Only an active and enabled button is found, so one on a hidden panel reads as missing
        // rather than as not interactable.
        Button button = Find<Button>(name);
        if (button == null) return $"no active button '{name}'";
        if (!button.interactable) return $"button '{name}' is not interactable";
        button.onClick.Invoke();
        return null;
    }

    /// <summary>Sets the active Slider named name, as dragging it would.</summary>
    public static string Slide(string name, float value)
    {
        Slider slider = Find<Slider>(name);
        if (slider == null) return $"no active slider '{name}'";
        slider.value = value;
        return null;
    }

    static T Find<T>(string name) where T : Behaviour
    {
        // Names match exactly and with case; with no sort order, which of several active objects
        // sharing a name comes back is not fixed.
        foreach (T c in UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None))
            if (c.name == name && c.isActiveAndEnabled) return c;
        return null;
    }

    /// <summary>One typed command: "N KEY...", "click NAME" or "slide NAME VALUE".</summary>
    public static string Execute(string line)
    {
        // A null separator array splits on any whitespace and RemoveEmptyEntries drops the gaps: "
        // 30  w   a " gives ["30", "w", "a"].
        string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return null;
        switch (parts[0].ToLowerInvariant())
        {
            case "click":
                return parts.Length == 2 ? Click(parts[1]) : "usage: click NAME";
            case "slide":
                return parts.Length == 3 && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float v)
                    ? Slide(parts[1], v) : "usage: slide NAME VALUE";
        }
        // Any other first word must be a frame count of zero or more; "0 w" only changes the held
        // keys and asks Host.Run for no frames.
        if (!int.TryParse(parts[0], out int frames) || frames < 0)
            return "unknown command: " + line.Trim();
        var keys = new List<KeyCode>();
        for (int i = 1; i < parts.Length; i++)
        {
            // Enum.TryParse ignores case here ("w" gives KeyCode.W) but would also accept a plain
            // number such as "97" as a KeyCode value; the int check rejects those, so only key
            // names pass.
            if (!Enum.TryParse(parts[i], true, out KeyCode key) || int.TryParse(parts[i], out _))
                return "unknown key: " + parts[i];
            keys.Add(key);
        }
        // Keys are applied only after every one has parsed, so a line with a bad key keeps the
        // previous held keys and plays nothing.
        Play(frames, keys.ToArray());
        return null;
    }

    /// <summary>What the screen shows now, on one line.</summary>
    public static string Status()
    {
        var sb = new StringBuilder();
        sb.Append('[').Append(Text("TimeText")).Append("] ").Append(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            PlayerHealth hp = player.GetComponent<PlayerHealth>();
            PlayerExperience exp = player.GetComponent<PlayerExperience>();
            sb.Append(" pos ").Append(((Vector2)player.transform.position).ToString())
              .Append(" HP ").Append(hp.hp).Append('/').Append(hp.maxHP)
              .Append(" Lv ").Append(exp.level).Append(" exp ").Append(exp.currentExp).Append('/').Append(exp.expToNext);
        }
        sb.Append(" kills ").Append(RunStatsTracker.Instance != null ? RunStatsTracker.Instance.KillCount : 0)
          .Append(" foes ").Append(UnityEngine.Object.FindObjectsByType<EnemyHealth>(FindObjectsSortMode.None).Length)
          .Append(NearestOrb(player))
          .Append(" timeScale ").Append(Time.timeScale.ToString(CultureInfo.InvariantCulture));
        string countdown = Text("Countdown");
        if (!string.IsNullOrEmpty(countdown)) sb.Append(" | ").Append(countdown);
        CanvasGroup banner = Find<CanvasGroup>("BossBanner");
        if (banner != null && banner.alpha > 0f && Text("BossBanner").Length > 0) sb.Append(" | banner: ").Append(Text("BossBanner"));
        // A panel counts as shown while its Image is active and enabled, so SetActive(false) on
        // the panel drops its whole section.
        if (Find<Image>("LevelUpPanel") != null)
        {
            sb.Append(" | LEVEL UP:");
            foreach (string card in new[] { "Card1", "Card2", "Card3" })
            {
                Button button = Find<Button>(card);
                // The first TMP_Text under a card is its "Label" child, made before the card's
                // "Desc" text, so this lists the card names.
                if (button != null) sb.Append(" [").Append(card).Append("] ").Append(button.GetComponentInChildren<TMP_Text>().text);
            }
        }
        if (Find<Image>("GameOverPanel") != null) sb.Append(" | GAME OVER: ").Append(Text("RunStats").Replace("\n", ", ")).Append(" [Restart]");
        // Volume prints with at most two decimals: 0.5 gives "0.5", 1 gives "1", 0.333 gives
        // "0.33".
        if (Find<Image>("PausePanel") != null) sb.Append(" | PAUSED [Resume] [Quit] volume ").Append(Find<Slider>("Volume").value.ToString("0.##", CultureInfo.InvariantCulture));
        if (Find<Image>("QuitPanel") != null) sb.Append(" | ").Append(Text("Message")).Append(" [Yes] [No]");
        if (GUILayout.labels.Count > 0) sb.Append(" | debug: ").Append(string.Join("; ", GUILayout.labels));
        return sb.ToString();
    }

    /// <summary>
    /// Squared distances order the orbs the same as distances, without a square root. best starts
    /// at the first orb and only a strictly closer one replaces it, so ties keep the earlier orb.
    /// With no player the count reads 0 even when orbs exist.
    /// </summary>
    static string NearestOrb(GameObject player)
    {
        Exp[] orbs = UnityEngine.Object.FindObjectsByType<Exp>(FindObjectsSortMode.None);
        if (orbs.Length == 0 || player == null) return " orbs 0";
        Vector2 from = player.transform.position, best = orbs[0].transform.position;
        foreach (Exp orb in orbs)
            if (((Vector2)orb.transform.position - from).sqrMagnitude < (best - from).sqrMagnitude) best = orb.transform.position;
        return $" orbs {orbs.Length} nearest {best}";
    }

    static string Text(string name) => Find<TMP_Text>(name)?.text ?? "";
}

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = args.Length > 0 ? args[0] : "SampleScene";
        try { Game.Start(scene); }
        catch (ArgumentException e) when (!Application.CanStreamedLevelBeLoaded(scene))
        {
            Console.WriteLine(e.Message);
            return 1;
        }
        Console.WriteLine(Game.Status());
        string line;
        // Reading stops at end of input, or as soon as Host reports a quit request, even with
        // lines left.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Blank and comment lines are skipped here, so they print no status line.
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
            string problem = Game.Execute(line);
            if (problem != null) Console.WriteLine(problem);
            Console.WriteLine(Game.Status());
        }
        if (Host.QuitRequested) Console.WriteLine("(quit)");
        return 0;
    }
}

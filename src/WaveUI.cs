/*
 * Shows the boss countdown and a timed boss banner for a WaveManager. The BossSpawned and
 * BossDefeated handlers only set the banner text and timer. Update refreshes the countdown and
 * holds or fades the banner every frame, on unscaled time.
 */
using UnityEngine;
using TMPro;

public class WaveUI : MonoBehaviour
{
    [Header("Refs")]
    public WaveManager waveManager;

    [Header("Texts")]
    public TMP_Text countdownText;
    public TMP_Text bossBannerText;
    public CanvasGroup bossBannerGroup;

    [Header("Banner")]
    public float bossBannerVisibleTime = 1.5f;
    public float bossBannerFadeSpeed = 3f;

    float _bannerTimer;

    void Awake()
    {
        // Awake runs before OnEnable, so a manager found here is the one OnEnable subscribes to;
        // if none is found, no events are subscribed.
        if (waveManager == null)
            waveManager = FindFirstObjectByType<WaveManager>();
    }

    void OnEnable()
    {
        if (waveManager == null)
            return;

        waveManager.BossSpawned += OnBossSpawned;
        waveManager.BossDefeated += OnBossDefeated;
    }

    void Start()
    {
        RefreshTexts();
        HideBannerImmediate();
    }

    void Update()
    {
        RefreshTexts();
        UpdateBanner();
    }

    void OnDisable()
    {
        if (waveManager == null)
            return;

        waveManager.BossSpawned -= OnBossSpawned;
        waveManager.BossDefeated -= OnBossDefeated;
    }

    void OnBossSpawned(string bossName)
    {
        ShowBanner(string.IsNullOrWhiteSpace(bossName) ? "Boss Incoming" : bossName + " Incoming");
    }

    void OnBossDefeated(string bossName)
    {
        ShowBanner("Boss Defeated");
    }

    void RefreshTexts()
    {
        if (waveManager == null)
            return;

        if (countdownText != null)
        {
            // While a boss lives the countdown slot shows its name; otherwise it shows time to the
            // next boss, or nothing once none remain.
            if (waveManager.IsBossAlive && waveManager.ActiveBoss != null)
            {
                countdownText.text = waveManager.ActiveBoss.bossName + " Active";
            }
            else
            {
                float next = waveManager.TimeUntilNextBoss;
                countdownText.text = next > 0f ? "Next Boss: " + FormatTime(next) : "";
            }
        }
    }

    void ShowBanner(string message)
    {
        if (bossBannerText != null)
            bossBannerText.text = message;

        if (bossBannerGroup != null)
        {
            bossBannerGroup.alpha = 1f;
            _bannerTimer = bossBannerVisibleTime;
        }
    }

    void HideBannerImmediate()
    {
        if (bossBannerGroup != null)
            bossBannerGroup.alpha = 0f;
    }

    void UpdateBanner()
    {
        if (bossBannerGroup == null)
            return;

        // The banner stays fully opaque for bossBannerVisibleTime, then fades at
        // bossBannerFadeSpeed per second: with defaults, 1.5 s solid, then 1/3 s to clear.
        if (_bannerTimer > 0f)
        {
            _bannerTimer -= Time.unscaledDeltaTime;
            bossBannerGroup.alpha = 1f;
            return;
        }

        bossBannerGroup.alpha = Mathf.MoveTowards(bossBannerGroup.alpha, 0f, bossBannerFadeSpeed * Time.unscaledDeltaTime);
    }

    string FormatTime(float seconds)
    {
        // Rounds up so a partial second still shows: 75.2 becomes 76, printed as 01:16.
        int totalSeconds = Mathf.Max(0, Mathf.CeilToInt(seconds));
        int mins = totalSeconds / 60;
        int secs = totalSeconds % 60;
        return string.Format("{0:00}:{1:00}", mins, secs);
    }
}

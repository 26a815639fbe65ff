/*
 * Keeps one persistent pause menu that freezes and resumes play and stores the master volume.
 * OpenPause shows the panel, sets timeScale to 0 and stops the game and wave timers. ClosePause
 * undoes this unless a game-over panel is visible. Escape only closes an open menu and is ignored
 * while a game-over or level-up panel is up.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared ESC pause menu at runtime. Attach to a persistent GO.
/// </summary>
public class PauseMenuController : MonoBehaviour
{
    private const string VolumePrefKey = "MasterVolume";

    [SerializeField] private GameObject panel;
    [SerializeField] private Slider volumeSlider;

    private bool _menuOpen;

    public static PauseMenuController Instance { get; private set; }

    public bool IsMenuOpen => _menuOpen;

    private void Awake()
    {
        // A later copy destroys its own GameObject and stops, so Instance keeps pointing at the
        // first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        if (panel != null)
        {
            panel.SetActive(false);
        }

        // Restores the saved volume, defaulting to full and clamped to 0..1.
        AudioListener.volume = Mathf.Clamp01(PlayerPrefs.GetFloat(VolumePrefKey, 1f));

        if (volumeSlider != null)
        {
            // Sets the slider without firing onValueChanged, so loading does not write the value
            // straight back to PlayerPrefs.
            volumeSlider.SetValueWithoutNotify(AudioListener.volume);
            volumeSlider.onValueChanged.AddListener(OnVolumeChanged);
        }
    }

    private void OnDestroy()
    {
        // Only the live instance clears the static, so a destroyed duplicate does not null it.
        if (Instance == this)
        {
            Instance = null;
        }

        if (volumeSlider != null)
        {
            volumeSlider.onValueChanged.RemoveListener(OnVolumeChanged);
        }
    }

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }

        GameOverUI gameOver = FindFirstObjectByType<GameOverUI>();
        if (gameOver != null && gameOver.IsPanelVisible)
        {
            return;
        }

        LevelUpUI levelUp = FindFirstObjectByType<LevelUpUI>();
        if (levelUp != null && levelUp.IsShowing)
        {
            return;
        }

        // Escape never opens the menu here; it only closes one opened through OpenPause.
        if (_menuOpen)
        {
            ClosePause();
        }
    }

    private void OnVolumeChanged(float value)
    {
        AudioListener.volume = Mathf.Clamp01(value);
        PlayerPrefs.SetFloat(VolumePrefKey, AudioListener.volume);
    }

    public void OpenPause()
    {
        if (_menuOpen)
        {
            return;
        }

        _menuOpen = true;

        if (panel != null)
        {
            panel.SetActive(true);
        }

        Time.timeScale = 0f;

        if (GameTimer.Instance != null)
        {
            GameTimer.Instance.StopTimer();
        }

        WaveManager waveManager = FindFirstObjectByType<WaveManager>();
        if (waveManager != null)
        {
            waveManager.StopTimer();
        }
    }

    public void ClosePause()
    {
        if (!_menuOpen)
        {
            return;
        }

        _menuOpen = false;

        if (panel != null)
        {
            panel.SetActive(false);
        }

        // If the game is over, time stays frozen and the timers stay stopped after the panel
        // closes.
        GameOverUI gameOver = FindFirstObjectByType<GameOverUI>();
        if (gameOver != null && gameOver.IsPanelVisible)
        {
            return;
        }

        Time.timeScale = 1f;

        if (GameTimer.Instance != null)
        {
            GameTimer.Instance.StartTimer();
        }

        WaveManager waveManager = FindFirstObjectByType<WaveManager>();
        if (waveManager != null)
        {
            waveManager.StartTimer();
        }
    }
}

/*
 * Shows the game-over panel with the run's survival time and kill count, and starts a new run on
 * request. Show fills the stats text from GameTimer and RunStatsTracker, then plays a 0.35-second
 * fade-in of the panel with a red flash fading out behind it. EnsureEffectObjects, which Awake and
 * Show both call, creates the CanvasGroup and flash Image that the fade animates. Restart returns
 * time scale, stats, timer and waves to their starting values, hides the panel and reloads the
 * active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class GameOverUI : MonoBehaviour
{
    [SerializeField] private GameObject panel;
    [SerializeField] private TextMeshProUGUI runStatsText;
    private CanvasGroup _panelGroup;
    private UnityEngine.UI.Image _flashImage;
    /// <summary>
    /// Holds the running effect so that a second Show or a Hide can stop it early; the routine
    /// clears it itself when it completes.
    /// </summary>
    private Coroutine _effectRoutine;
    public bool IsPanelVisible => panel != null && panel.activeSelf;

    void Awake()
    {
        EnsureEffectObjects();
        if (panel != null) panel.SetActive(false);
    }

    public void Show()
    {
        EnsureEffectObjects();
        if (panel != null) panel.SetActive(true);

        if (runStatsText != null)
        {
            float elapsed = (GameTimer.Instance != null) ? GameTimer.Instance.Elapsed : 0f;
            int kills = (RunStatsTracker.Instance != null) ? RunStatsTracker.Instance.KillCount : 0;
            // Elapsed seconds split into whole minutes and leftover seconds: 125.7 gives 2 and 5,
            // shown as 02:05.
            int minutes = Mathf.FloorToInt(elapsed / 60f);
            int seconds = Mathf.FloorToInt(elapsed % 60f);
            runStatsText.text = $"생존 시간 {minutes:00}:{seconds:00}\n처치 {kills}";
        }

        if (_effectRoutine != null) StopCoroutine(_effectRoutine);
        _effectRoutine = StartCoroutine(PlayGameOverEffect());
    }

    public void Hide()
    {
        if (_effectRoutine != null)
        {
            StopCoroutine(_effectRoutine);
            _effectRoutine = null;
        }
        if (panel != null) panel.SetActive(false);
    }

    public void Restart()
    {
        // Time.timeScale is global and survives a scene load, so a run that ended while frozen at
        // 0 would otherwise restart frozen.
        Time.timeScale = 1f;

        // 런 통계 리셋
        RunStatsTracker.Instance?.ResetStats();

        // GameTimer persists across scene loads, so the reload does not zero its elapsed time;
        // that has to happen here.
        if (GameTimer.Instance != null)
        {
            GameTimer.Instance.ResetTimer();
            GameTimer.Instance.StartTimer();
        }

        WaveManager wave = FindFirstObjectByType<WaveManager>();
        if (wave != null)
        {
            wave.ResetAll();
            wave.StartTimer();
        }

        Hide();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    private void EnsureEffectObjects()
    {
        if (panel == null) return;

        // 기존 패널에는 CanvasGroup이 없을 수 있으므로 동적으로 부착한다.
        if (_panelGroup == null)
        {
            _panelGroup = panel.GetComponent<CanvasGroup>();
            if (_panelGroup == null)
                _panelGroup = panel.AddComponent<CanvasGroup>();
        }

        // 붉은 화면 효과용 이미지도 코드로 생성해 기존 씬 구조를 건드리지 않는다.
        if (_flashImage != null) return;

        GameObject flashObj = new GameObject("GameOverRedFlash");
        RectTransform rt = flashObj.AddComponent<RectTransform>();
        rt.SetParent(panel.transform, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        // As the first sibling, the flash draws beneath the panel's other children, so text and
        // buttons stay on top of the red tint.
        rt.SetAsFirstSibling();

        _flashImage = flashObj.AddComponent<UnityEngine.UI.Image>();
        _flashImage.color = new Color(0.9f, 0f, 0f, 0f);
        // With raycasting off, the full-screen flash does not catch clicks meant for the panel's
        // buttons.
        _flashImage.raycastTarget = false;
    }

    private System.Collections.IEnumerator PlayGameOverEffect()
    {
        if (_panelGroup != null) _panelGroup.alpha = 0f;

        float elapsed = 0f;
        const float duration = 0.35f;

        while (elapsed < duration)
        {
            // Unscaled time lets the fade play even while the game is frozen at time scale 0.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            if (_panelGroup != null)
                _panelGroup.alpha = Mathf.SmoothStep(0f, 1f, t);

            if (_flashImage != null)
            {
                float alpha = Mathf.Lerp(0.5f, 0f, t);
                _flashImage.color = new Color(0.9f, 0f, 0f, alpha);
            }

            yield return null;
        }

        if (_panelGroup != null) _panelGroup.alpha = 1f;
        if (_flashImage != null) _flashImage.color = new Color(0.9f, 0f, 0f, 0f);
        _effectRoutine = null;
    }
}

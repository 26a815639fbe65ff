/*
 * Writes a GameTimer's reading as mm:ss every frame. It uses the inspector reference if set,
 * otherwise the shared instance, otherwise any timer in the scene.
 */
using UnityEngine;
using TMPro;

public class GameTimerUI : MonoBehaviour
{
    public GameTimer timer;
    public TMP_Text timeText;

    void Awake()
    {
        if (timer == null && GameTimer.Instance != null)
            timer = GameTimer.Instance;

        if (timer == null)
            timer = FindFirstObjectByType<GameTimer>();
    }

    void Update()
    {
        // Checked again each frame, so the text starts updating once a timer exists.
        if (timer == null && GameTimer.Instance != null)
            timer = GameTimer.Instance;
        if (timer == null || timeText == null) return;

        int minutes = timer.GetMinutes();
        int seconds = timer.GetSeconds();
        timeText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }
}

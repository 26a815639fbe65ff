using UnityEngine;

/// <summary>
/// 게임화면(실행 모드)에서 멈춤(Freeze) 원인을 화면에 표시합니다.
/// - Time.timeScale이 바뀌는 순간을 콘솔에 로그로 남깁니다.
/// - (선택) 화면 좌상단에 현재 상태를 그림.
/// 씬에 한 개만 두면 됩니다.
/// </summary>
public class PlayModeFreezeDebugHUD : MonoBehaviour
{
    public bool visible = true;
    public KeyCode toggleKey = KeyCode.F3;

    private float _prevTimeScale = 1f;

    private void Update()
    {
        if (Input.GetKeyDown(toggleKey))
        {
            visible = !visible;
        }

        // Only changes are logged, so a frozen game logs once rather than every frame.
        float ts = Time.timeScale;
        if (!Mathf.Approximately(ts, _prevTimeScale))
        {
            Debug.Log($"[FreezeDebug] Time.timeScale {_prevTimeScale} -> {ts}", this);
            _prevTimeScale = ts;
        }
    }

    private void OnGUI()
    {
        if (!visible) return;

        // These lookups run on every OnGUI call, several times per frame, while the overlay is
        // visible.
        PlayerExperience exp = FindFirstObjectByType<PlayerExperience>();
        LevelUpUI ui = FindFirstObjectByType<LevelUpUI>();

        // Fixed 380x130 box at the top left, in screen pixels.
        GUILayout.BeginArea(new Rect(8f, 8f, 380f, 130f), GUI.skin.box);
        GUILayout.Label($"Time.timeScale = {Time.timeScale}");
        GUILayout.Label("PendingLevelUp = " + (exp != null ? exp.PendingLevelUp.ToString() : "n/a"));
        GUILayout.Label("LevelUpUI.IsShowing = " + (ui != null ? ui.IsShowing.ToString() : "n/a"));
        GUILayout.Label($"[{toggleKey}] HUD 토글");
        GUILayout.EndArea();
    }
}

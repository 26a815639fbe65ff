using UnityEngine;
using TMPro;

/// <summary>
/// Quit confirmation dialog opened from the pause menu. Attach to a persistent GO, as
/// PauseMenuController is.
/// </summary>
public class QuitConfirmController : MonoBehaviour
{
    [SerializeField] private GameObject panel;
    [SerializeField] private TMP_Text messageText;

    private bool _open;
    private float _prevTimeScale = 1f;

    public static QuitConfirmController Instance { get; private set; }

    public bool IsOpen => _open;

    /// <summary>
    /// Singleton that survives scene loads; a second copy destroys its whole GameObject.
    /// </summary>
    private void Awake()
    {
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
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void Open()
    {
        if (_open)
        {
            return;
        }

        _open = true;

        // 설정 에셋의 폰트(없으면 TMP 기본 폰트)를 메시지에 적용한다.
        if (messageText != null)
        {
            messageText.font = QuitConfirmSettings.Font;
        }

        if (panel != null)
        {
            panel.SetActive(true);
        }

        // The scale found here is given back on Cancel, so closing over an open pause menu keeps
        // the game frozen.
        _prevTimeScale = Time.timeScale;
        Time.timeScale = 0f;
    }

    public void Cancel()
    {
        if (!_open)
        {
            return;
        }

        _open = false;

        if (panel != null)
        {
            panel.SetActive(false);
        }

        Time.timeScale = _prevTimeScale;
    }

    public void Confirm()
    {
        Debug.Log("[QuitConfirmController] 게임 종료");
        Application.Quit();
    }
}

/*
 * Shows up to three upgrade choices on card buttons and reports the clicked one through a
 * callback, leaving closing to the caller via Hide. Show checks that each non-null choice among
 * the first three has a button. It then binds all three slots, hides empty ones, activates and
 * recolours the panel, and raises its canvas. The pause menu reads IsShowing to ignore Escape
 * while choices are open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 레벨업 선택 UI. GameOverUI 처럼 인스펙터 문자열 대신 TMP 참조 + 코드 갱신.
/// </summary>
public class LevelUpUI : MonoBehaviour
{
    [Header("Panel")]
    public GameObject panel;

    [Header("Cards (3개)")]
    public Button card1;
    public Button card2;
    public Button card3;

    public TMP_Text card1Name;
    public TMP_Text card1Desc;
    public TMP_Text card2Name;
    public TMP_Text card2Desc;
    public TMP_Text card3Name;
    public TMP_Text card3Desc;

    private bool _showing;

    public bool IsShowing => _showing;

    void Awake()
    {
        // With no panel assigned it falls back to this GameObject, so Show and Hide always have an
        // object to toggle.
        if (panel == null)
        {
            panel = gameObject;
        }

        panel.SetActive(false);
    }

    /// <summary>
    /// 선택 UI를 표시하고, 플레이어가 카드를 누르면 onSelected 콜백으로 전달합니다.
    /// UI를 닫는 것은 호출 측에서 Hide()로 처리합니다.
    /// </summary>
    /// <returns>패널을 실제로 띄웠으면 true</returns>
    public bool Show(UpgradeData[] choices, System.Action<UpgradeData> onSelected)
    {
        // With nothing to choose or no callback, it returns false without touching the UI.
        if (choices == null || choices.Length == 0 || onSelected == null)
        {
            _showing = false;
            return false;
        }

        // Only the first three choices are used. A null choice needs no button, so its slot is
        // skipped here and hidden later.
        for (int i = 0; i < choices.Length && i < 3; i++)
        {
            if (choices[i] == null)
            {
                continue;
            }

            Button cardButton = i switch
            {
                0 => card1,
                1 => card2,
                _ => card3
            };

            if (cardButton == null)
            {
                _showing = false;
                Debug.LogError("[LevelUpUI] 선택지가 있는데 해당 Button이 비어 있습니다. card1~3 할당을 확인하세요.", this);
                return false;
            }
        }

        // Validation finishes before any UI changes, so a missing button leaves the screen as it
        // was.
        _showing = true;

        // Every slot is rebound, even past the end of choices, so texts and listeners from an
        // earlier set do not linger. For example, two choices clear the third card.
        BindCard(card1, card1Name, card1Desc, choices.Length > 0 ? choices[0] : null, onSelected);
        BindCard(card2, card2Name, card2Desc, choices.Length > 1 ? choices[1] : null, onSelected);
        BindCard(card3, card3Name, card3Desc, choices.Length > 2 ? choices[2] : null, onSelected);

        if (card1 != null)
        {
            card1.gameObject.SetActive(choices.Length > 0 && choices[0] != null);
        }

        if (card2 != null)
        {
            card2.gameObject.SetActive(choices.Length > 1 && choices[1] != null);
        }

        if (card3 != null)
        {
            card3.gameObject.SetActive(choices.Length > 2 && choices[2] != null);
        }

        GameObject targetPanel = panel != null ? panel : gameObject;
        targetPanel.SetActive(true);

        Image panelImage = targetPanel.GetComponent<Image>();
        if (panelImage != null)
        {
            panelImage.color = new Color(0.05f, 0.05f, 0.12f, 0.92f);
        }

        Button[] cardButtons = { card1, card2, card3 };
        foreach (Button btn in cardButtons)
        {
            if (btn == null)
            {
                continue;
            }

            Image btnImg = btn.GetComponent<Image>();
            if (btnImg != null)
            {
                btnImg.color = new Color(0.4f, 0.4f, 0.5f, 1f);
            }
        }

        // Turns on the nearest parent canvas if it is inactive, so the cards can draw even when
        // that canvas was hidden.
        Canvas canvas = targetPanel.GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            if (!canvas.gameObject.activeInHierarchy)
            {
                canvas.gameObject.SetActive(true);
            }

            // Keep upgrade UI visible above all other in-game UI.
            canvas.sortingOrder = 999;
        }

        Canvas.ForceUpdateCanvases();

        return true;
    }

    private void BindCard(Button btn, TMP_Text nameText, TMP_Text descText, UpgradeData data, System.Action<UpgradeData> onSelected)
    {
        if (btn != null)
        {
            // Clears earlier listeners first; without this, each Show would add another callback
            // and one click would fire several.
            btn.onClick.RemoveAllListeners();
            btn.interactable = data != null;

            if (data != null)
            {
                // The closure captures this slot's data, so each button reports its own choice.
                btn.onClick.AddListener(() =>
                {
                    onSelected?.Invoke(data);
                });
            }
        }

        if (nameText != null)
        {
            nameText.text = data != null ? data.displayName : "";
        }

        if (descText != null)
        {
            descText.text = data != null ? data.description : "";
        }
    }

    public void Hide()
    {
        _showing = false;
        GameObject targetPanel = panel != null ? panel : gameObject;
        targetPanel.SetActive(false);
    }
}

/*
 * Each frame it maps the player's health and experience onto two UI fill images, taking the
 * components from the object tagged "Player" in Awake when they are left unassigned. The
 * experience image is forced into a left-origin horizontal fill and tinted between two colors by
 * the same ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerHUD : MonoBehaviour
{
    [Header("Refs")]
    public PlayerHealth playerHealth;
    public PlayerExperience playerExp;

    [Header("UI")]
    public Image hpFill;
    public Image expFill;

    [Header("EXP Color")]
    public Color expLowColor = new Color(0.45f, 0.45f, 0.45f, 1f);
    public Color expHighColor = new Color(0.65f, 1f, 0.45f, 1f);

    private bool _warnedSameFill;

    void Awake()
    {
        if (playerHealth == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
                playerHealth = player.GetComponent<PlayerHealth>();
        }

        if (playerExp == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
                playerExp = player.GetComponent<PlayerExperience>();
        }
    }

    void Update()
    {
        // If both fields point at one image, the experience write below overwrites the health fill
        // each frame, so this warns once per component lifetime.
        if (!_warnedSameFill && hpFill != null && expFill != null && hpFill == expFill)
        {
            _warnedSameFill = true;
            Debug.LogWarning("[PlayerHUD] hpFill 과 expFill 이 같은 Image로 연결되어 있습니다. 각각 다른 Fill Image를 연결하세요.");
        }

        // The maxHP guard avoids dividing by zero, and Clamp01 keeps hp above maxHP or below zero
        // inside 0..1.
        if (playerHealth != null && hpFill != null && playerHealth.maxHP > 0)
        {
            hpFill.fillAmount = Mathf.Clamp01((float)playerHealth.hp / playerHealth.maxHP);
        }

        if (playerExp != null && expFill != null && playerExp.expToNext > 0)
        {
            if (expFill.type != Image.Type.Filled)
            {
                expFill.type = Image.Type.Filled;
            }

            expFill.fillMethod = Image.FillMethod.Horizontal;
            expFill.fillOrigin = (int)Image.OriginHorizontal.Left;

            // With currentExp 30 and expToNext 120 the ratio is 0.25, so the bar is a quarter full
            // and its color sits a quarter of the way from expLowColor to expHighColor.
            float ratio = Mathf.Clamp01((float)playerExp.currentExp / playerExp.expToNext);
            expFill.fillAmount = ratio;
            // 에디터에서 Image 색을 하얗게 두면 게이지가 거의 안 보임 — 색을 코드로 골라 줍니다.
            expFill.color = Color.Lerp(expLowColor, expHighColor, ratio);
        }
    }
}

/*
 * Tracks an enemy's hit points and turns hits into feedback. TakeDamage lowers hp, refreshes the
 * fill image, tints the sprites, spawns a hit effect and applies a knockback impulse; reaching
 * zero calls Die. Die runs once: it raises Died, counts the kill, drops the experience prefab,
 * then destroys or deactivates the object. LateUpdate keeps the world-space bar in place and ends
 * the flash when its timer runs out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Collider2D))]
public class EnemyHealth : MonoBehaviour
{
    public int maxHP = 3;

    [Tooltip("World Space HP UI의 최상위 빈 오브젝트(캔버스 부모). HP_Back/HP_Fill 같은 자식 RectTransform에 직접 넣지 말 것.")]
    public Transform hpBarRoot;
    public Image hpFillImage;
    public float knockbackForce = 4f;

    [Tooltip("켜면 스크립트가 HP 바 위치를 바꾸지 않습니다. 프리팹/씬에서 hpBarRoot(예: HPBar) Transform으로 직접 배치하세요.")]
    public bool hpBarUsePrefabPosition;

    [Tooltip("hpBarUsePrefabPosition이 꺼져 있을 때만 적용. hpBarRoot의 부모가 이 적 루트이면 로컬 좌표, 아니면 월드 좌표로 더합니다.")]
    public Vector3 hpBarOffset = new Vector3(0f, -0.9f, 0f);

    private int hp;
    private Rigidbody2D rb;

    void Awake()
    {
        hp = maxHP;
        rb = GetComponent<Rigidbody2D>();
        // Renderers assigned in the Inspector are kept. Only an empty list is filled with all
        // child sprites.
        if (renderers == null || renderers.Length == 0)
            renderers = GetComponentsInChildren<SpriteRenderer>();
        UpdateHpUI();
    }

    public int CurrentHP => hp;

    public bool IsDead => hasDied || hp <= 0;

    bool hasDied = false;   // 중복 처리 방지

    public event Action<EnemyHealth> Died;

    public bool destroyOnDeath = true; // 웨이브에서는 보통 OFF 추천

    public float flashTime = 0.08f;
    public Color flashColor = new Color(1f, 0.25f, 0.25f);
    public SpriteRenderer[] renderers;

    float flashTimer;

    void LateUpdate()
    {
        // 위치
        if (hpBarRoot != null && !hpBarUsePrefabPosition)
        {
            // A bar parented to the enemy takes the offset in local space. Otherwise the offset is
            // added to the world position each frame, after movement has run.
            if (hpBarRoot.parent == transform)
                hpBarRoot.localPosition = hpBarOffset;
            else
                hpBarRoot.position = transform.position + hpBarOffset;
        }

        // 피격 플래시 타이머
        if (flashTimer > 0f)
        {
            flashTimer -= Time.deltaTime;
            // The flash ends by setting every renderer to white, not to its earlier color.
            if (flashTimer <= 0f) SetFlash(false);
        }
    }

    public void TakeDamage(int dmg, Vector2 fromDir)
    {
        if (dmg <= 0) return;
        if (hasDied) return;

        // Clamping keeps hp within 0 to maxHP. For example, hp 1 hit for 3 becomes 0, not -2.
        hp = Mathf.Clamp(hp - dmg, 0, maxHP);
        UpdateHpUI();

        // 피격 플래시
        flashTimer = flashTime;
        SetFlash(true);

        if (hitEffectPrefab != null)
            Instantiate(hitEffectPrefab, transform.position + hitEffectOffset, Quaternion.identity).gameObject.SetActive(true);

        // 넉백(적은 움직여도 되니 그대로)
        if (rb != null && knockbackForce > 0f)
        {
            // A near-zero direction gives no push at all.
            Vector2 dir = fromDir.sqrMagnitude > 0.0001f ? fromDir.normalized : Vector2.zero;
            rb.AddForce(dir * knockbackForce, ForceMode2D.Impulse);
        }

        if (hp <= 0)
            Die();
    }

    public void SetMaxHP(int newMaxHP, bool healToFull = true)
    {
        maxHP = Mathf.Max(1, newMaxHP);
        // With healToFull off, hp is only capped: hp 2 stays 2 under a new max of 5 and drops to 1
        // under a new max of 1.
        hp = healToFull ? maxHP : Mathf.Min(hp, maxHP);
        UpdateHpUI();
    }

    void UpdateHpUI()
    {
        if (hpFillImage == null) return;

        // Two of three hit points gives a fill of about 0.667.
        hpFillImage.fillAmount = Mathf.Clamp01((float)hp / maxHP);
    }

    void SetFlash(bool on)
    {
        if (renderers == null) return;
        Color c = on ? flashColor : Color.white;
        foreach (var r in renderers)
            if (r) r.color = c;
    }

    void Die()
    {
        if (hasDied) return;
        // Set before any notification so a listener cannot run the death steps a second time.
        hasDied = true;

        // 웨이브 매니저에 "죽었다" 알림
        Died?.Invoke(this);
        if (RunStatsTracker.Instance != null)
            RunStatsTracker.Instance.RegisterEnemyKill();

        // 경험치 드랍
        if (expPrefab != null)
            Instantiate(expPrefab, transform.position, Quaternion.identity);

        // Died has already fired either way. Deactivating keeps the object alive instead of
        // removing it.
        if (destroyOnDeath) Destroy(gameObject);
        else gameObject.SetActive(false);
    }

    [Header("Hit VFX")]
    public HitEffect hitEffectPrefab;
    public Vector3 hitEffectOffset = Vector3.zero;

    [Header("Drop")]
    public GameObject expPrefab;
}

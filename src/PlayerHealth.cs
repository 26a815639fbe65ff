/*
 * Tracks the player's hit points, ignoring hits during a short invincibility window and answering
 * accepted ones with an effect, a sprite flash, knockback through the movement controller and a
 * world-space bar refresh. When hp reaches zero it tints the body, plays a death effect, disables
 * the controller, colliders and weapon behaviours, stops the timers, sets Time.timeScale to 0 and
 * shows the game-over UI. The _dead flag makes later TakeDamage calls return at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerHealth : MonoBehaviour
{
    public int maxHP = 10;
    public int hp;

    [Header("Invincibility")]
    public float invincibleTime = 0.5f;
    private float invUntil;

    [Header("Hit VFX")]
    public HitEffect hitEffectPrefab;
    public Vector3 hitEffectOffset = new Vector3(0f, 0.3f, 0f);
    public SpriteRenderer[] flashRenderers;
    public float flashTime = 0.08f;
    public Color flashColor = new Color(1f, 0.25f, 0.25f);
    private float flashTimer;

    [Header("Death VFX")]
    public Vector3 deathEffectOffset = new Vector3(0f, 0.25f, 0f);
    public Color deathEffectColor = new Color(1f, 0.12f, 0.08f, 1f);
    public Color deathBodyColor = new Color(0.45f, 0.04f, 0.04f, 0.85f);

    [Header("Hit Feel")]
    public float knockbackSpeed = 6f; // 피격 시 밀려나는 속도 (0이면 비활성)

    [Header("World HP Bar")]
    [Tooltip("World Space HP UI의 최상위 빈 오브젝트(캔버스 부모). 배경/Fill Image가 붙은 자식 RectTransform에 직접 넣지 말 것.")]
    public Transform hpBarRoot;

    public Image hpFillImage;
    [Tooltip("hpBarUsePrefabPosition이 꺼져 있을 때만 적용. hpBarRoot의 부모가 플레이어 루트이면 로컬 좌표, 아니면 월드 좌표로 더합니다.")]
    public Vector3 hpBarOffset = new Vector3(0f, 0.9f, 0f);
    [Tooltip("켜면 스크립트가 HP 바 위치를 바꾸지 않습니다. 프리팹/씬에서 hpBarRoot Transform으로 직접 배치하세요.")]
    public bool hpBarUsePrefabPosition = false;

    private PlayerControllerTopDown _controller;
    private bool _dead;

    private void Awake()
    {
        // Any hp value set in the inspector is overwritten here, so the player always starts at
        // maxHP.
        hp = maxHP;
        _controller = GetComponent<PlayerControllerTopDown>();

        if (flashRenderers == null || flashRenderers.Length == 0)
        {
            // These renderers are shared by the hit flash and the death tint.
            flashRenderers = GetComponentsInChildren<SpriteRenderer>();
        }

        UpdateHpUI();
    }

    private void LateUpdate()
    {
        // 캐릭터 이동을 따라가도록 HP 바 위치만 갱신한다.
        if (hpBarRoot != null && !hpBarUsePrefabPosition)
        {
            // As a direct child the offset is applied locally, so it also follows the player's
            // scale and rotation.
            if (hpBarRoot.parent == transform)
            {
                hpBarRoot.localPosition = hpBarOffset;
            }
            else
            {
                hpBarRoot.position = transform.position + hpBarOffset;
            }
        }

        // 피격 플래시 타이머
        if (flashTimer > 0f)
        {
            flashTimer -= Time.deltaTime;
            // With flashTime 0.08 at 60 frames per second the flash lasts about five frames.
            if (flashTimer <= 0f) SetFlash(false);
        }
    }

    private void SetFlash(bool on)
    {
        if (flashRenderers == null) return;
        // Turning off restores plain white, not whatever color the renderers had before.
        Color c = on ? flashColor : Color.white;
        foreach (var r in flashRenderers)
            if (r) r.color = c;
    }

    private void UpdateHpUI()
    {
        if (hpFillImage == null || maxHP <= 0) return;

        // World HP 바는 fillAmount가 실제로 줄어드는 방식이어야 체감이 좋다.
        hpFillImage.fillAmount = Mathf.Clamp01(hp / (float)maxHP);
    }

    /// <summary>씬에서 수동으로 체력만 바꾼 뒤 World HP Bar만 맞출 때 호출합니다. (hp 값은 바꾸지 않음)</summary>
    public void RefreshHpUI()
    {
        UpdateHpUI();
    }

    public void TakeDamage(int dmg)
    {
        TakeDamage(dmg, Vector2.zero);
    }

    /// <summary>피격 방향(공격자→플레이어)을 넘기면 그 방향으로 넉백됩니다.</summary>
    public void TakeDamage(int dmg, Vector2 hitFromDir)
    {
        if (_dead) return;

        // With invincibleTime 0.5 and a hit at time 3.0, every hit before 3.5 is ignored entirely,
        // with no damage, flash or knockback; the window opens before dmg is checked, so a
        // zero-damage hit also starts it.
        if (Time.time < invUntil) return;
        invUntil = Time.time + invincibleTime;

        if (hitEffectPrefab != null)
        {
            var fx = Instantiate(hitEffectPrefab, transform.position + hitEffectOffset, Quaternion.identity);
            fx.gameObject.SetActive(true);
        }

        flashTimer = flashTime;
        SetFlash(true);

        // 넉백 (피격 방향으로 살짝 밀려남)
        if (knockbackSpeed > 0f && hitFromDir.sqrMagnitude > 0.0001f && _controller != null)
        {
            // The single-argument overload passes Vector2.zero, which fails the sqrMagnitude check
            // above, so it never knocks back.
            _controller.AddKnockback(hitFromDir.normalized, knockbackSpeed);
        }

        hp -= dmg;
        UpdateHpUI();
        if (hp <= 0)
        {
            // The bar was refreshed before this clamp, but Clamp01 already drew a negative hp as
            // empty.
            hp = 0;
            _dead = true;
            PlayDeathFeedback();
            Debug.Log("Player Dead — Time.timeScale=0 (게임 오버 UI가 있으면 표시됩니다).", this);
            GameTimer timer = FindFirstObjectByType<GameTimer>();
            if (timer != null) timer.StopTimer();
            WaveManager wave = FindFirstObjectByType<WaveManager>();
            if (wave != null) wave.StopTimer();
            // Setting timeScale to 0 halts deltaTime-driven logic, which is why flashTimer is
            // zeroed in PlayDeathFeedback rather than left to count down.
            Time.timeScale = 0;
            GameOverUI gameOverUI = FindFirstObjectByType<GameOverUI>();
            if (gameOverUI != null) gameOverUI.Show();
        }
    }

    private void PlayDeathFeedback()
    {
        flashTimer = 0f;
        SetBodyColor(deathBodyColor);
        PlayerDeathEffect.Play(transform.position + deathEffectOffset, deathEffectColor);

        if (_controller != null) _controller.enabled = false;

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null) rb.linearVelocity = Vector2.zero;

        Collider2D[] colliders = GetComponentsInChildren<Collider2D>();
        foreach (var col in colliders) col.enabled = false;

        MonoBehaviour[] behaviours = GetComponentsInChildren<MonoBehaviour>();
        foreach (var behaviour in behaviours)
        {
            // Disabling IPlayerWeapon components also stops PlayerWeaponManager from ticking them,
            // since it skips weapons whose enabled flag is false.
            if (behaviour is IPlayerWeapon)
            {
                behaviour.enabled = false;
            }
        }
    }

    private void SetBodyColor(Color color)
    {
        if (flashRenderers == null) return;

        foreach (var r in flashRenderers)
        {
            if (r != null) r.color = color;
        }
    }
}

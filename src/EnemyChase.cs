/*
 * Drives a melee enemy that steers its Rigidbody2D toward a target and runs a touch attack through
 * a small state machine. Touching a Player-tagged collider starts a telegraph. The windup timer
 * ticked in Update then enters recovery and deals damage, and recovery ends back in idle.
 * FixedUpdate reads the attack state to freeze movement whenever it is not idle. The collision
 * callbacks keep the shared playerCollider that both the aim indicator and the damage step read.
 * The attackVfx transform has two roles: the aim indicator during the windup and a short scaling
 * flash on a hit.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class EnemyChase : MonoBehaviour
{
    public Transform target;
    public float speed = 3.2f;
    /// <summary>
    /// Within this distance the velocity is zeroed instead of pushing further into the target.
    /// </summary>
    public float stopDistance = 0.6f;

    public int touchDamage = 1;
    /// <summary>
    /// This value is loaded into hitTimer when recovery begins. With the defaults (cooldown 0.5 s,
    /// recover 0.4 s) the enemy is idle again after 0.4 s, but contact can only start a new windup
    /// 0.1 s after that.
    /// </summary>
    public float touchCooldown = 0.5f;

    public float attackWindup = 0.35f;
    public float attackRecover = 0.4f;
    public Color telegraphColor = new Color(1f, 0.8f, 0.35f);

    [Header("Attack VFX")]
    public Transform attackVfx;
    public SpriteRenderer attackVfxSR;
    public float attackVfxDistance = 0.5f;
    public float attackVfxDuration = 0.12f;

    private enum AttackState
    {
        Idle,
        Telegraph,
        Recover
    }

    private Rigidbody2D rb;
    /// <summary>
    /// Counts down every frame in Update with no floor, so any value at or below zero means the
    /// cooldown is over.
    /// </summary>
    private float hitTimer;
    private float stateTimer;
    private Collider2D playerCollider;
    private bool attackApplied;
    /// <summary>
    /// Child sprite colors captured in Awake. SetTelegraphVisual matches them by index to a freshly
    /// fetched renderer array, and any index past the cached array falls back to white.
    /// </summary>
    private Color[] baseColors;
    private AttackState attackState = AttackState.Idle;
    private Coroutine attackVfxRoutine;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Zero gravity and frozen rotation let the body move freely on the plane and keep it
        // upright when collisions push it.
        rb.gravityScale = 0f;
        rb.freezeRotation = true;

        // VFX는 대상이 있으면 초기에 끄기
        if (attackVfx != null && attackVfxSR == null)
            attackVfxSR = attackVfx.GetComponent<SpriteRenderer>();

        // Starts hidden. Only SetTelegraphVisual and the flash coroutine turn it on.
        if (attackVfx != null) attackVfx.gameObject.SetActive(false);

        CacheBaseColors();
    }

    void Start()
    {
        if (target == null)
        {
            // Falls back to the first Player-tagged object only when nothing was assigned. If none
            // is found, FixedUpdate returns early and leaves the velocity as it is.
            GameObject p = GameObject.FindGameObjectWithTag("Player");
            if (p != null) target = p.transform;
        }
    }

    void Update()
    {
        hitTimer -= Time.deltaTime;
        TickAttackState(Time.deltaTime);
    }

    void FixedUpdate()
    {
        if (target == null) return;

        Vector2 pos = rb.position;
        Vector2 tpos = target.position;

        float dist = Vector2.Distance(pos, tpos);

        // 공격 준비/경직 중에는 이동 정지
        if (attackState != AttackState.Idle)
        {
            // Clearing velocity every physics step keeps the enemy rooted through both the windup
            // and recovery.
            rb.linearVelocity = Vector2.zero;
            return;
        }

        // 멈추는 거리
        if (dist <= stopDistance)
        {
            rb.linearVelocity = Vector2.zero;
        }
        else
        {
            Vector2 dir = (tpos - pos).normalized;
            // Velocity is overwritten each step rather than accelerated, so the enemy moves at
            // full speed at once.
            rb.linearVelocity = dir * speed;
        }
    }

    void OnCollisionStay2D(Collision2D collision)
    {
        if (!collision.collider.CompareTag("Player"))
            return;

        // Stored on every stay callback so TickAttackState aims at and damages this collider.
        // OnCollisionExit2D clears it, so breaking contact before the windup ends avoids the hit.
        playerCollider = collision.collider;

        // 접촉 유지 중에는 재시도하지 않고, 쿨다운이 끝났을 때만 다시 접촉 판정
        if (attackState == AttackState.Idle && hitTimer <= 0f)
            EnterTelegraph();
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.collider == playerCollider)
            playerCollider = null;
    }

    void ShowAttackVfx(Vector2 dirToPlayer)
    {
        if (attackVfx == null) return;

        // A near-zero vector is replaced by pointing right. That gives an angle of 0 degrees,
        // while straight up (0,1) gives 90.
        dirToPlayer = dirToPlayer.sqrMagnitude > 0.0001f ? dirToPlayer.normalized : Vector2.right;

        // 적에서 플레이어 방향으로 이펙트 표시
        attackVfx.position = (Vector2)transform.position + dirToPlayer * attackVfxDistance;

        // 방향에 맞춰 회전 (선택)
        float angle = Mathf.Atan2(dirToPlayer.y, dirToPlayer.x) * Mathf.Rad2Deg;
        attackVfx.rotation = Quaternion.Euler(0f, 0f, angle);

        if (attackVfxRoutine != null) StopCoroutine(attackVfxRoutine);
        // Restarting drops any flash in progress, so two coroutines never drive scale and alpha at
        // once.
        attackVfxRoutine = StartCoroutine(AttackVfxFlash());
    }

    void UpdateAttackIndicator(Vector2 dirToPlayer)
    {
        if (attackVfx == null) return;

        // Same placement as ShowAttackVfx but without the flash. It runs each frame of the windup
        // so the indicator follows the player.
        dirToPlayer = dirToPlayer.sqrMagnitude > 0.0001f ? dirToPlayer.normalized : Vector2.right;

        attackVfx.position = (Vector2)transform.position + dirToPlayer * attackVfxDistance;

        float angle = Mathf.Atan2(dirToPlayer.y, dirToPlayer.x) * Mathf.Rad2Deg;
        attackVfx.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    void CacheBaseColors()
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();

        if (renderers == null || renderers.Length == 0)
            return;

        baseColors = new Color[renderers.Length];

        for (int i = 0; i < renderers.Length; i++)
            baseColors[i] = renderers[i] != null ? renderers[i].color : Color.white;
    }

    void SetTelegraphVisual(bool on)
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();

        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] == null) continue;

            // Without a cached color, a renderer is reset to white.
            Color baseColor = baseColors != null && i < baseColors.Length ? baseColors[i] : Color.white;
            renderers[i].color = on ? telegraphColor : baseColor;
        }

        if (attackVfx != null)
            attackVfx.gameObject.SetActive(on);
    }

    void EnterTelegraph()
    {
        attackState = AttackState.Telegraph;
        // With attackWindup at 0.35 s, the hit lands on the first frame where the summed deltaTime
        // reaches 0.35.
        stateTimer = attackWindup;
        attackApplied = false;
        SetTelegraphVisual(true);
    }

    void EnterRecover()
    {
        attackState = AttackState.Recover;
        stateTimer = attackRecover;
        // The cooldown starts at the moment of the hit attempt, whether or not damage lands.
        hitTimer = touchCooldown;
        SetTelegraphVisual(false);
    }

    void TickAttackState(float dt)
    {
        if (attackState == AttackState.Idle)
            return;

        stateTimer -= dt;

        if (attackState == AttackState.Telegraph)
        {
            if (playerCollider != null)
            {
                // The direction is recomputed every frame so the indicator tracks a moving player.
                Vector2 dirToPlayer = ((Vector2)playerCollider.transform.position - (Vector2)transform.position).normalized;
                UpdateAttackIndicator(dirToPlayer);
            }

            if (!attackApplied && stateTimer <= 0f)
            {
                // Set before acting so the remaining frames of this state cannot apply the hit
                // again.
                attackApplied = true;
                // Recover first: it hides the telegraph indicator, which would also hide the hit flash.
                EnterRecover();
                TryApplyAttackDamage();
            }

            return;
        }

        // Recovery simply waits out its timer. Movement resumes on the next FixedUpdate once the
        // state is idle.
        if (attackState == AttackState.Recover && stateTimer <= 0f)
            attackState = AttackState.Idle;
    }

    void TryApplyAttackDamage()
    {
        // If contact broke during the windup the attack does nothing, though recovery and the
        // cooldown have already started.
        if (playerCollider == null) return;

        PlayerHealth ph = playerCollider.GetComponent<PlayerHealth>();
        if (ph == null) return;

        Vector2 dirToPlayer = ((Vector2)playerCollider.transform.position - (Vector2)transform.position).normalized;
        ph.TakeDamage(touchDamage, dirToPlayer);
        ShowAttackVfx(dirToPlayer);
    }

    System.Collections.IEnumerator AttackVfxFlash()
    {
        attackVfx.gameObject.SetActive(true);

        // 알파 초기화(있으면)
        if (attackVfxSR != null)
        {
            Color c = attackVfxSR.color;
            c.a = 1f;
            attackVfxSR.color = c;
        }

        float t = 0f;
        // Over attackVfxDuration the scale grows from 0.6 to 1.1 and alpha falls from 1 to 0.1.
        // Halfway through (k 0.5) that is scale 0.85 and alpha 0.55.
        float startScale = 0.6f;
        float endScale = 1.1f;

        while (t < attackVfxDuration)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / attackVfxDuration);

            float s = Mathf.Lerp(startScale, endScale, k);
            attackVfx.localScale = Vector3.one * s;

            if (attackVfxSR != null)
            {
                Color c = attackVfxSR.color;
                c.a = Mathf.Lerp(1f, 0.1f, k);
                attackVfxSR.color = c;
            }

            yield return null;
        }

        // Clearing the handle tells ShowAttackVfx and OnDisable that no flash is running.
        attackVfx.gameObject.SetActive(false);
        attackVfxRoutine = null;
    }

    void OnDisable()
    {
        if (attackVfxRoutine != null)
        {
            StopCoroutine(attackVfxRoutine);
            attackVfxRoutine = null;
        }

        if (attackVfx != null)
            attackVfx.gameObject.SetActive(false);

        // Restores sprite colors and returns to idle, so a re-enabled enemy starts without a
        // pending attack or a stale contact.
        SetTelegraphVisual(false);
        attackState = AttackState.Idle;
        playerCollider = null;
    }
}

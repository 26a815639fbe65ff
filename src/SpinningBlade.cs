/*
 * Orbits one hitbox around the owner and damages enemies it overlaps, on a fixed cooldown. An
 * outside caller drives WeaponTick each frame, and the move direction it passes is not read. Each
 * tick advances the angle and rescales the orbit and hitbox from the damage rate, then moves the
 * optional visual. The enemy-layer query runs at most once per hitInterval. Awake captures the
 * inspector radii, so scaling never compounds.
 */
using UnityEngine;

public class SpinningBlade : MonoBehaviour, IPlayerWeapon
{
    [Header("Damage")]
    public int damage = 1;
    public float hitInterval = 0.2f;

    [Header("Movement")]
    public float radius = 1.3f;
    public float rotateSpeed = 360f;

    [Header("Hitbox")]
    public float hitRadius = 0.4f;
    public LayerMask enemyLayer;

    [Header("Visual Scaling")]
    [Tooltip("이 DPS를 기준으로 블레이드 크기를 1배로 잡습니다.")]
    public float referenceDPS = 5f;
    [Tooltip("블레이드 시각/범위 최소 배수")]
    public float minScale = 0.7f;
    [Tooltip("블레이드 시각/범위 최대 배수")]
    public float maxScale = 1.8f;

    [Header("VFX (선택)")]
    public Transform bladeVisual;

    /// <summary>
    /// Radii captured in Awake; the runtime radii are these times the DPS scale, so editing radius
    /// or hitRadius in play mode has no effect on WeaponTick.
    /// </summary>
    private float _baseRadius;
    private float _baseHitRadius;
    private float angle;
    private float nextHitTime;

    void Awake()
    {
        _baseRadius = radius;
        _baseHitRadius = hitRadius;
    }

    public void WeaponTick(Vector2 lastMoveDir)
    {
        // The interval is floored at 0.01 to avoid dividing by zero. With damage 3 and interval
        // 0.2, DPS is 15; against referenceDPS 5 the ratio is 3, clamped to maxScale 1.8, so a 1.3
        // orbit becomes 2.34.
        float currentDPS = damage / Mathf.Max(0.01f, hitInterval);
        float scale = Mathf.Clamp(referenceDPS > 0f ? currentDPS / referenceDPS : 1f, minScale, maxScale);

        float runtimeRadius = _baseRadius * scale;
        float runtimeHitRadius = _baseHitRadius * scale;

        angle += rotateSpeed * Time.deltaTime;
        if (angle >= 360f)
            angle -= 360f;

        Vector2 center = transform.position;
        Vector2 offset = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * runtimeRadius;
        Vector2 bladeWorldPos = center + offset;

        if (bladeVisual != null)
        {
            bladeVisual.position = bladeWorldPos;
            bladeVisual.rotation = Quaternion.Euler(0f, 0f, angle);
            bladeVisual.localScale = Vector3.one * scale;
        }

        // Movement and visuals update every tick; only the overlap query waits for the cooldown.
        if (Time.time < nextHitTime) return;
        nextHitTime = Time.time + hitInterval;

        Collider2D[] hits = Physics2D.OverlapCircleAll(bladeWorldPos, runtimeHitRadius, enemyLayer);
        foreach (var hit in hits)
        {
            EnemyHealth eh = hit.GetComponent<EnemyHealth>();
            if (eh != null)
            {
                // The direction sent with the damage points from the owner, not from the blade, to
                // the enemy.
                Vector2 dir = (Vector2)hit.transform.position - center;
                eh.TakeDamage(damage, dir);
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Vector2 center = transform.position;
        float previewRadius = Application.isPlaying && _baseRadius > 0f ? _baseRadius : radius;
        float previewHitRadius = Application.isPlaying && _baseHitRadius > 0f ? _baseHitRadius : hitRadius;
        Vector2 offset = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * previewRadius;
        Vector2 p = center + offset;

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(p, previewHitRadius);
    }
}

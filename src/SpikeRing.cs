using UnityEngine;

/// <summary>
/// 스킬: "스파이크 필드"
/// - 캐릭터를 중심으로 일정 간격마다 장판 범위(스파이크 필드) 안의 적에게 피해를 줍니다.
/// </summary>
[AddComponentMenu("Weapons/SpikeField")]
public class SpikeRing : MonoBehaviour, IPlayerWeapon
{
    [Header("Damage")]
    public int damage = 1;
    public float tickInterval = 0.6f;            // 몇 초마다 한 번씩 데미지

    [Header("Field")]
    public float outerRadius = 1.8f;             // 실제 피해 판정 원의 바깥 반지름
    [Tooltip("시각 효과용 반경 배수 (1이면 실제 사거리와 동일)")]
    public float visualRadiusMultiplier = 0.7f;  // 화면에 보이는 원 크기 비율

    public LayerMask enemyLayer;                 // 적 레이어

    [Header("VFX (선택)")]
    public Transform ringVisual;                // 장판 링 오브젝트
    public float ringFlashTime = 0.15f;         // 틱 공격 때 링이 번쩍하는 시간

    // 내부 상태
    private float nextTickTime;
    private float ringTimer;

    private void Start()
    {
        if (ringVisual != null)
        {
            // The ring sprite starts hidden, and nothing here turns it back on.
            SpriteRenderer sr = ringVisual.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.enabled = false;
            }
        }
    }

    // PlayerWeaponManager가 Update 대신 이 함수를 호출합니다.
    public void WeaponTick(Vector2 lastMoveDir)
    {
        Vector2 center = transform.position;

        // 공격 타이밍
        if (Time.time >= nextTickTime)
        {
            nextTickTime = Time.time + tickInterval;
            ringTimer = ringFlashTime;

            Collider2D[] hits = Physics2D.OverlapCircleAll(center, outerRadius, enemyLayer);
            foreach (var col in hits)
            {
                Vector2 fromPlayer = (Vector2)col.transform.position - center;
                // OverlapCircleAll matches any collider overlapping the circle, but only enemies
                // whose transform lies inside outerRadius are hit.
                if (fromPlayer.magnitude > outerRadius) continue;

                EnemyHealth enemy = col.GetComponent<EnemyHealth>();
                if (enemy != null)
                {
                    // The player-to-enemy offset is passed unnormalized as the hit direction.
                    enemy.TakeDamage(damage, fromPlayer);
                }
            }
        }

        // VFX 업데이트 (링 비주얼이 따로 있으면 사용)
        if (ringVisual != null)
        {
            ringVisual.position = center;
            // 원형 장판 크기는 바깥 반지름 × visualRadiusMultiplier 로 맞춘다.
            float visualRadius = Mathf.Max(0.01f, outerRadius * visualRadiusMultiplier);
            ringVisual.localScale = new Vector3(visualRadius * 2f, visualRadius * 2f, 1f);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Vector2 center = transform.position;

        // 바깥 원 (장판)
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(center, outerRadius);
    }
}

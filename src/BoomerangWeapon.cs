using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 스킬: "부메랑"
/// - 쿨타임마다 마지막 이동 방향으로 던져 사거리 끝에서 플레이어에게 되돌아옵니다.
/// - 오가는 길에 닿은 적은 한 번 던질 때마다 한 번씩 피해를 받습니다.
/// </summary>
public class BoomerangWeapon : MonoBehaviour, IPlayerWeapon
{
    [Header("Damage")]
    public int boomerangDamage = 2;
    public float cooldown = 1.6f;                // 다시 던지기까지 대기 시간

    [Header("Flight")]
    public float range = 4f;                     // 날아가는 최대 거리
    public float speed = 9f;
    public float hitRadius = 0.45f;

    public LayerMask enemyLayer;                 // 적 레이어

    [Header("VFX (선택)")]
    public Transform visual;                     // 부메랑 스프라이트
    public float spinSpeed = 720f;

    // 내부 상태
    private bool _flying;
    private bool _returning;
    private Vector2 _pos;
    private Vector2 _dir;
    private float _nextThrowTime;
    private float _spin;
    private readonly HashSet<EnemyHealth> _hitThisThrow = new HashSet<EnemyHealth>();

    // PlayerWeaponManager가 Update 대신 이 함수를 호출합니다.
    public void WeaponTick(Vector2 lastMoveDir)
    {
        Vector2 center = transform.position;

        if (!_flying)
        {
            _pos = center;
            if (Time.time >= _nextThrowTime)
            {
                // A zero direction falls back to down, the player's initial facing.
                _dir = lastMoveDir.sqrMagnitude > 0.0001f ? lastMoveDir.normalized : Vector2.down;
                _flying = true;
                _returning = false;
                _hitThisThrow.Clear();
            }
        }

        if (_flying)
        {
            float step = speed * Time.deltaTime;
            if (!_returning)
            {
                _pos += _dir * step;
                if ((_pos - center).magnitude >= range)
                    _returning = true;
            }
            else
            {
                // The way back follows the player, wherever it has moved since the throw.
                _pos = Vector2.MoveTowards(_pos, center, step);
                if ((_pos - center).sqrMagnitude < 0.0001f)
                {
                    _flying = false;
                    _nextThrowTime = Time.time + cooldown;
                }
            }

            HitEnemies();
        }

        if (visual != null)
        {
            _spin += spinSpeed * Time.deltaTime;
            visual.position = _pos;
            visual.rotation = Quaternion.Euler(0f, 0f, _spin);
        }
    }

    private void HitEnemies()
    {
        Collider2D[] hits = Physics2D.OverlapCircleAll(_pos, hitRadius, enemyLayer);
        foreach (var col in hits)
        {
            EnemyHealth enemy = col.GetComponent<EnemyHealth>();
            // Add returns false for an enemy already hit on this throw.
            if (enemy != null && _hitThisThrow.Add(enemy))
            {
                enemy.TakeDamage(boomerangDamage, (Vector2)col.transform.position - _pos);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, range);
    }
}

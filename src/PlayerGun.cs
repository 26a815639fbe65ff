using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// 원거리 자동 사격: 전체 씬은 실행 중 추가되는 적까지 포함해 FindObjectsByType으로 사정거리 내 최근접을 고릅니다.
/// 근접용 Physics2D 캐시는 스폰 직후(표시 전)까지 반영이 느릴 수 있어 원거리에서는 전체 스캔을 사용합니다.
/// </summary>
public class PlayerGun : MonoBehaviour, IPlayerWeapon
{
	[Header("Bullet")]
	public Bullet bulletPrefab;

	public int bulletDamage = 1;
	public float shootCooldown = 0.6f;
	public float bulletSpawnDistance = 0.6f;

	[Header("Targeting")]
	public float targetRange = 8f;

	[Header("Audio")]
	public AudioSource audioSource;
	public AudioClip shootClip;

	private float _nextShootTime;

	private void Awake()
	{
		if (audioSource == null)
			audioSource = GetComponent<AudioSource>();
	}

	/// <summary>플레이어 무기 공통 호출 (총은 이동 방향을 사격에 사용하지 않음).</summary>
	public void WeaponTick(Vector2 _)
	{
		if (Time.time < _nextShootTime) return;

		// 씬의 모든 EnemyHealth를 조회 (스폰 타이밍·캐시 불일치 방지)
		EnemyHealth[] units = Object.FindObjectsByType<EnemyHealth>(FindObjectsSortMode.None);
		if (units == null || units.Length == 0) return;

		Vector2 from = transform.position;
		EnemyHealth best = null;
		// Starting the best distance at range squared means only enemies strictly inside
		// targetRange qualify.
		float bestD2 = targetRange * targetRange;
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] == null) continue;
			float d2 = ((Vector2)units[i].transform.position - from).sqrMagnitude;
			if (d2 < bestD2)
			{
				bestD2 = d2;
				best = units[i];
			}
		}

		// Cooldown is set only when a target exists, so the gun fires at once when an enemy enters
		// range.
		if (best == null) return;

		Vector2 dir = ((Vector2)best.transform.position - from).normalized;
		_nextShootTime = Time.time + shootCooldown;
		Fire(dir);
	}

	private void Fire(Vector2 dir)
	{
		Vector2 spawnPos = (Vector2)transform.position + dir * bulletSpawnDistance;

		Bullet b = Instantiate(bulletPrefab, spawnPos, Quaternion.identity);
		b.damage = bulletDamage;
		// The layer is forced to the one named Enemy here, whatever the prefab holds.
		b.enemyLayer = LayerMask.GetMask("Enemy");
		b.Fire(dir);

		// SFX
		if (shootClip != null && audioSource != null)
			audioSource.PlayOneShot(shootClip);
	}
}

/*
 * Runs an automatic melee swing toward the last movement direction whenever the cooldown has
 * passed. WeaponTick takes the move input, updates the facing and starts AttackRoutine. That
 * coroutine waits the windup, damages enemies in a circle ahead, shows a growing, fading slash
 * sprite, then waits through the active and recover phases. nextAttackTime is the only gate
 * between swings, and vfxCoroutine keeps at most one slash animation running.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Auto-melee attack every X seconds while the player is alive.
/// Uses time-based windup/active/recover instead of OnMouseDown.
///
/// 항상 마지막 이동 방향(lastMoveDir)으로 스윙합니다.
/// 공격 쿨타임 0.75s (기본값). hitbox/VFX는 방향 오프셋 중심으로 계산합니다.
/// </summary>
public class PlayerCombat : MonoBehaviour, IPlayerWeapon
{
	[Header("Attack Timing")]
	[Tooltip("스윙 간 최소 쿨타임(초). 낮을수록 자동 연속 공격 빈도 증가. 기본 0.75초입니다.")]
	public float attackCooldown = 0.75f;

	public float windupTime = 0.05f;
	public float activeTime = 0.07f;
	public float recoverTime = 0.08f;

	[Header("Hitbox")]
	public float hitDistance = 1.3f;
	public float hitRadius = 0.55f;
	public int damage = 1;

	[Header("Refs")]
	public Transform attackVfx;
	public SpriteRenderer attackVfxSR;
	public LayerMask enemyLayer;

	[Header("VFX")]
	public float vfxScale = 1.2f;

	[Header("Audio")]
	public AudioSource audioSource;
	public AudioClip attackClip;
	public AudioClip hitClip;

	private float nextAttackTime;
	private Coroutine vfxCoroutine;

	/// <summary>WeaponTick에서 갱신. 마지막으로 0이 아닌 방향.</summary>
	public Vector2 lastMoveDir = Vector2.down;

	private void Reset()
	{
		if (attackVfx != null && attackVfxSR == null)
			attackVfxSR = attackVfx.GetComponent<SpriteRenderer>();
	}

	private void Awake()
	{
		if (attackVfx != null && attackVfxSR == null)
			attackVfxSR = attackVfx.GetComponent<SpriteRenderer>();

		if (audioSource == null)
			audioSource = GetComponent<AudioSource>();

		if (attackVfx != null)
			attackVfx.gameObject.SetActive(false);
	}

	public void WeaponTick(Vector2 moveDir)
	{
		// 이동 입력이 있을 때만 바라보는 방향 갱신 (멈추면 마지막 방향 유지)
		if (moveDir.sqrMagnitude > 0.0001f)
			lastMoveDir = moveDir.normalized;

		// Only auto-attack when cooldown allows
		if (Time.time >= nextAttackTime)
			TryAttack();
	}

	private void TryAttack()
	{
		if (Time.time < nextAttackTime) return;

		// The cooldown counts from the start of a swing. With defaults the phases take 0.05 + 0.07
		// + 0.08 = 0.2 s, under the 0.75 s cooldown, so swings do not overlap. A cooldown below
		// the phase total lets several routines run at once.
		nextAttackTime = Time.time + attackCooldown;
		// The facing is copied now, so turning during the windup does not move this swing.
		StartCoroutine(AttackRoutine(lastMoveDir));
	}

	private IEnumerator AttackRoutine(Vector2 dir)
	{
		if (dir.sqrMagnitude < 0.0001f)
			dir = Vector2.down;
		dir = dir.normalized;

		// Windup
		yield return new WaitForSeconds(windupTime);

		// Active
		ShowVfx(dir, true);
		PlayAttackSfx();
		DoHit(dir);

		yield return new WaitForSeconds(activeTime);
		ShowVfx(dir, false);

		// Recover
		yield return new WaitForSeconds(recoverTime);

		// 자동 공격이므로 추가 쿨타임은 제거(중복 적용 방지)
	}

	private void DoHit(Vector2 dir)
	{
		// With defaults the circle is centred 1.3 units along dir with radius 0.55, covering 0.75
		// to 1.85 units out from the player.
		Collider2D[] hits = Physics2D.OverlapCircleAll(
			(Vector2)transform.position + dir * hitDistance,
			hitRadius,
			enemyLayer
		);

		bool hitAny = false;
		for (int i = 0; i < hits.Length; i++)
		{
			EnemyHealth enemy = hits[i].GetComponent<EnemyHealth>();
			if (enemy != null)
			{
				enemy.TakeDamage(damage, dir);
				hitAny = true;
			}
		}

		// The hit sound plays once per swing however many enemies were struck, and not at all on a
		// miss.
		if (hitAny)
			PlayHitSfx();
	}

	private void ShowVfx(Vector2 dir, bool on)
	{
		if (attackVfx == null) return;

		if (on)
		{
			attackVfx.gameObject.SetActive(true);
			// The slash sits at 90% of hitDistance, 1.17 units by default, and is turned so its
			// local +x points along dir. For example, dir (0,-1) gives -90 degrees.
			attackVfx.position = (Vector2)transform.position + dir * (hitDistance * 0.9f);

			float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
			attackVfx.rotation = Quaternion.Euler(0f, 0f, angle);

			// Stops any previous slash animation so two routines never fight over scale and alpha.
			if (vfxCoroutine != null) StopCoroutine(vfxCoroutine);
			vfxCoroutine = StartCoroutine(AttackVfxRoutine());
		}
		else
		{
			if (vfxCoroutine != null)
			{
				StopCoroutine(vfxCoroutine);
				vfxCoroutine = null;
			}
			attackVfx.gameObject.SetActive(false);
		}
	}

	private IEnumerator AttackVfxRoutine()
	{
		if (attackVfxSR != null)
		{
			Color c = attackVfxSR.color;
			c.a = 1f;
			attackVfxSR.color = c;
		}

		float t = 0f;
		// With vfxScale 1.2 the slash grows from 0.84 to 1.44 while alpha falls from 1 to 0.1 over
		// activeTime.
		float startScale = vfxScale * 0.7f;
		float endScale = vfxScale * 1.2f;

		while (t < activeTime)
		{
			t += Time.deltaTime;
			float u = Mathf.Clamp01(t / activeTime);

			float s = Mathf.Lerp(startScale, endScale, u);
			attackVfx.localScale = Vector3.one * s;

			if (attackVfxSR != null)
			{
				Color c = attackVfxSR.color;
				c.a = Mathf.Lerp(1f, 0.1f, u);
				attackVfxSR.color = c;
			}

			yield return null;
		}
	}
	
	private void PlayAttackSfx()
	{
		if (attackClip == null) return;

		if (audioSource == null)
			audioSource = GetComponent<AudioSource>();

		if (audioSource != null)
			audioSource.PlayOneShot(attackClip);
	}

	private void PlayHitSfx()
	{
		if (hitClip == null) return;

		if (audioSource == null)
			audioSource = GetComponent<AudioSource>();

		if (audioSource != null)
			audioSource.PlayOneShot(hitClip);
	}

	/// <summary>
	/// Stops the slash animation and hides it, so a half-faded slash is not left visible.
	/// </summary>
	private void OnDisable()
	{
		if (vfxCoroutine != null)
		{
			StopCoroutine(vfxCoroutine);
			vfxCoroutine = null;
		}
		if (attackVfx != null)
			attackVfx.gameObject.SetActive(false);
	}

	private void OnDrawGizmosSelected()
	{
		Vector2 dir = lastMoveDir.sqrMagnitude > 0.0001f ? lastMoveDir.normalized : Vector2.down;
		Vector2 hitCenter = (Vector2)transform.position + dir * hitDistance;

		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(hitCenter, hitRadius);
	}
}

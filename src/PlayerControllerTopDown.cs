using UnityEngine;

/// <summary>
/// Top-down movement for player.
/// - Uses Rigidbody2D for collisions.
/// - Supports dash while keeping walls blocking.
/// - Keyboard input handled automatically (null-safe).
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class PlayerControllerTopDown : MonoBehaviour
{
	[Header("Move")]
	public float moveSpeed = 5.5f;

	[Header("Dash")]
	public float dashSpeed = 12f;
	public float dashDuration = 0.12f;
	public float dashCooldown = 0.6f;

	[Header("Knockback (피격)")]
	public float knockbackDecay = 18f;

	private Rigidbody2D rb;
	private Vector2 input;
	private Vector2 lastMoveDir = Vector2.down;
	private Vector2 knockbackVelocity;

	private bool isDashing;
	private float dashTimer;
	private float cooldownTimer;

	public Vector2 LastMoveDir => lastMoveDir;

	public bool IsDashing => isDashing;

	/// <summary>적 근접·원거리 공격에 맞았을 때 플레이어를 밀어냅니다.</summary>
	public void AddKnockback(Vector2 direction, float speed)
	{
		// A near-zero direction is ignored, so knockback never turns into NaN. Repeated hits add
		// up rather than replace.
		if (direction.sqrMagnitude > 0.0001f)
			knockbackVelocity += direction.normalized * speed;
	}

	void Awake()
	{
		rb = GetComponent<Rigidbody2D>();

		// Make sure physics is stable for top-down
		rb.gravityScale = 0f;
		rb.freezeRotation = true;
	}

	void Update()
	{
		// --- Keyboard input (no null) ---
		input = new Vector2(
			Input.GetAxisRaw("Horizontal"),
			Input.GetAxisRaw("Vertical")
		);
		// Normalized so diagonal input is not faster than straight input.
		input = input.normalized;

		if (input.sqrMagnitude > 0.01f)
			lastMoveDir = input;

		// --- Dash timers ---
		cooldownTimer -= Time.deltaTime;

		// --- Dash input ---
		// Dash (left shift)
		if (!isDashing && cooldownTimer <= 0f && Input.GetKeyDown(KeyCode.LeftShift))
		{
			isDashing = true;
			dashTimer = dashDuration;
			cooldownTimer = dashCooldown;
		}
	}

	void FixedUpdate()
	{
		// Decay knockback even while dashing.
		knockbackVelocity = Vector2.MoveTowards(knockbackVelocity, Vector2.zero, knockbackDecay * Time.fixedDeltaTime);

		// --- Dash overrides move speed ---
		if (isDashing)
		{
			// Knockback is added on top of the dash so hits still push during a dash.
			rb.linearVelocity = (lastMoveDir * dashSpeed) + knockbackVelocity;
			dashTimer -= Time.fixedDeltaTime;

			if (dashTimer <= 0f)
				isDashing = false;

			return;
		}

		// Normal movement (blocked by walls)
		rb.linearVelocity = (input * moveSpeed) + knockbackVelocity;
	}
}

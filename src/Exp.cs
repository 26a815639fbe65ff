/*
 * Experience pickup that uses a circle trigger sized from pickupRadius times the player's pickup
 * multiplier. The size is set on Awake and whenever the component is edited, so later multiplier
 * changes reach only new pickups unless the method is called again. Touching the player adds the
 * amount and destroys the pickup.
 */
using UnityEngine;

public class Exp : MonoBehaviour
{
    public int amount = 1;

    [Header("Pickup")]
    [Tooltip("CircleCollider2D 반경(로컬). 오브젝트 Scale이 작으면 월드 반경은 이 값 × Scale입니다.")]
    public float pickupRadius = 2.5f;

    void Awake()
    {
        ApplyPickupRadiusFromPlayer();
    }

    void OnValidate()
    {
        ApplyPickupRadiusFromPlayer();
    }

    /// <summary>씬에서 <see cref="PlayerExperience"/>를 찾아 픽업 반경 배율을 반영합니다.</summary>
    public void ApplyPickupRadiusFromPlayer()
    {
        var col = GetComponent<CircleCollider2D>();
        if (col == null)
            return;

        // For example, 2.5 with a multiplier of 1.2 gives 3.0. Multipliers at or below 0.01 are
        // ignored, and the floor keeps the radius at least 0.05.
        float radius = Mathf.Max(0.05f, pickupRadius);
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            PlayerExperience pe = player.GetComponent<PlayerExperience>();
            if (pe != null && pe.expPickupRadiusMultiplier > 0.01f)
                radius *= pe.expPickupRadiusMultiplier;
        }

        col.radius = radius;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;

        var pe = other.GetComponent<PlayerExperience>();
        if (pe != null)
            pe.AddExp(amount);

        // Destroyed on contact with any Player-tagged collider, even one without PlayerExperience.
        Destroy(gameObject);
    }
}

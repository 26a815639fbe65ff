using UnityEngine;

/// <summary>
/// PlayerGun 총알: 발사 방향으로 직진하다가 처음 닿은 적에게 피해를 주고 사라집니다.
/// 아무것도 맞히지 못하면 lifetime 뒤에 사라집니다.
/// </summary>
public class Bullet : MonoBehaviour
{
    [Header("Flight")]
    public float speed = 12f;
    public float lifetime = 1.5f;

    [Header("Damage")]
    public int damage = 1;
    public LayerMask enemyLayer;

    private Vector2 _dir;
    private bool _hit;

    public void Fire(Vector2 dir)
    {
        _dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
        float angle = Mathf.Atan2(_dir.y, _dir.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, angle);
        Destroy(gameObject, lifetime);
    }

    void Update()
    {
        // Scaled time, so a pause or hit stop holds the bullet in place.
        transform.position += (Vector3)(_dir * speed * Time.deltaTime);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Only the first enemy counts; a second overlap in the same step is ignored.
        if (_hit) return;
        if ((enemyLayer.value & (1 << other.gameObject.layer)) == 0) return;

        EnemyHealth enemy = other.GetComponent<EnemyHealth>();
        if (enemy == null) return;

        _hit = true;
        enemy.TakeDamage(damage, _dir);
        Destroy(gameObject);
    }
}

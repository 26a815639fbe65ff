/*
 * Plays a short hit flash. The sprite grows quickly from startScale to peakScale, then shrinks
 * toward 60% of peak while fading, and the object destroys itself once both phases have run. The
 * sparks restart on every enable.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class HitEffect : MonoBehaviour
{
    [Header("Circle")]
    public SpriteRenderer circleSprite;

    [Header("Particles")]
    public ParticleSystem sparkParticles;

    public float scaleInTime = 0.04f;
    public float scaleOutTime = 0.12f;
    public float startScale = 0.2f;
    public float peakScale = 1.4f;

    private float timer;
    private float totalTime;

    void Awake()
    {
        if (circleSprite == null) circleSprite = GetComponent<SpriteRenderer>();
        if (sparkParticles == null) sparkParticles = GetComponentInChildren<ParticleSystem>();
        // Computed once here, so editing the phase times after Awake changes the scaling but not
        // the moment of destruction.
        totalTime = scaleInTime + scaleOutTime;

        if (circleSprite != null)
        {
            circleSprite.color = Color.white;
            circleSprite.sortingOrder = 100;
        }
    }

    void OnEnable()
    {
        timer = 0f;
        if (circleSprite != null)
        {
            transform.localScale = Vector3.one * startScale;
            circleSprite.enabled = true;
            Color c = circleSprite.color;
            c.a = 1f;
            circleSprite.color = c;
        }
        if (sparkParticles != null) sparkParticles.Play();
    }

    void Update()
    {
        // Uses scaled delta time, so the effect freezes while time scale is 0.
        timer += Time.deltaTime;

        if (circleSprite != null)
        {
            if (timer <= scaleInTime)
            {
                float k = timer / scaleInTime;
                // Ease-out curve: with the defaults, at 0.02 s k is 0.5, eased to 0.75, giving a
                // scale of 0.2 + 1.2 × 0.75 = 1.1.
                k = 1f - (1f - k) * (1f - k);
                float scale = Mathf.Lerp(startScale, peakScale, k);
                transform.localScale = Vector3.one * scale;
            }
            else
            {
                float k = (timer - scaleInTime) / scaleOutTime;
                float scale = Mathf.Lerp(peakScale, peakScale * 0.6f, k);
                transform.localScale = Vector3.one * scale;
                Color c = circleSprite.color;
                c.a = 1f - k;
                circleSprite.color = c;
            }
        }

        if (timer >= totalTime)
            Destroy(gameObject);
    }
}

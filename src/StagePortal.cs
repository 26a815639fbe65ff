/*
 * Makes an object a trigger that loads another scene when a collider with the target tag enters
 * it. Entry is checked against tag and Build Settings, then a coroutine waits the delay and loads
 * the scene, and a flag blocks further loads. Awake, and Reset in the editor, give the object a
 * sprite, assigned or a generated oval, and fit a box collider to it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Collider2D))]
public class StagePortal : MonoBehaviour
{
    [Header("Target")]
    public string targetSceneName = "Stage2";
    public float transitionDelay = 0.1f;

    [Header("Filter")]
    public string targetTag = "Player";

    [Header("Visual")]
    [Tooltip("켜면 타원형 프로시저럴 스프라이트를 사용합니다. 끄면 portalSprite만 사용합니다.")]
    public bool useProceduralOvalSprite = true;
    public Sprite portalSprite;
    public Color portalColor = new Color(0.35f, 0.75f, 1f, 0.85f);
    public int sortingOrder = 50;
    [Tooltip("트리거 콜라이더를 스프라이트 크기에 맞출 때 배율")]
    public float colliderScale = 1.05f;

    static Sprite _cachedOvalSprite;

    /// <summary>
    /// Set when the load coroutine starts and never cleared here, so once a load begins later
    /// entries are ignored.
    /// </summary>
    bool isTransitioning;

    void Awake()
    {
        EnsureVisual();
    }

    void Reset()
    {
        // Reset runs when the component is added or reset in the editor, so new portals start as
        // triggers.
        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
            col.isTrigger = true;
        EnsureVisual();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (isTransitioning)
            return;

        if (!other.CompareTag(targetTag))
            return;

        if (!CanLoadTargetScene())
            return;

        StartCoroutine(LoadTargetSceneRoutine());
    }

    IEnumerator LoadTargetSceneRoutine()
    {
        isTransitioning = true;

        if (transitionDelay > 0f)
            yield return new WaitForSeconds(transitionDelay);

        SceneManager.LoadScene(targetSceneName);
    }

    bool CanLoadTargetScene()
    {
        if (string.IsNullOrWhiteSpace(targetSceneName))
        {
            Debug.LogWarning("[StagePortal] targetSceneName is empty.");
            return false;
        }

        if (!Application.CanStreamedLevelBeLoaded(targetSceneName))
        {
            Debug.LogWarning($"[StagePortal] Scene '{targetSceneName}' is not in Build Settings.");
            return false;
        }

        return true;
    }

    void EnsureVisual()
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr == null)
            sr = gameObject.AddComponent<SpriteRenderer>();

        sr.sortingOrder = sortingOrder;
        sr.color = portalColor;

        // The generated oval wins whenever the flag is set; portalSprite is used only with the
        // flag off, and an unset portalSprite falls back to the oval.
        if (useProceduralOvalSprite)
            sr.sprite = GetOrCreateOvalSprite();
        else if (portalSprite != null)
            sr.sprite = portalSprite;
        else
            sr.sprite = GetOrCreateOvalSprite();

        SyncColliderToSprite(sr);
    }

    void SyncColliderToSprite(SpriteRenderer sr)
    {
        if (sr == null || sr.sprite == null)
            return;

        // Only a BoxCollider2D is resized; other Collider2D types keep their own shape.
        BoxCollider2D box = GetComponent<BoxCollider2D>();
        if (box == null)
            return;

        // Bounds are in local units at the sprite's pixels per unit: the 48 by 28 oval at 100 is
        // 0.48 by 0.28, giving a 0.504 by 0.294 box at scale 1.05.
        Vector2 spriteSize = sr.sprite.bounds.size;
        float scale = Mathf.Max(0.01f, colliderScale);
        box.size = new Vector2(spriteSize.x * scale, spriteSize.y * scale);
    }

    static Sprite GetOrCreateOvalSprite()
    {
        // One texture and sprite are shared by every portal for the session.
        if (_cachedOvalSprite != null)
            return _cachedOvalSprite;

        const int width = 48;
        const int height = 28;

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Bilinear;
        tex.wrapMode = TextureWrapMode.Clamp;

        float cx = width * 0.5f - 0.5f;
        float cy = height * 0.5f - 0.5f;
        float rx = width * 0.5f - 0.5f;
        float ry = height * 0.5f - 0.5f;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                float dx = (x - cx) / rx;
                float dy = (y - cy) / ry;
                float dist = dx * dx + dy * dy;

                // dist is 1 on the ellipse edge; multiplying by 12 keeps alpha at 1 inside dist
                // 11/12 and fades it to 0 across the outer band, e.g. dist 0.95 gives 0.6, a soft
                // rim.
                float alpha = Mathf.Clamp01((1f - dist) * 12f);
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        tex.Apply();
        // HideAndDontSave keeps the generated assets out of saved scenes and from being unloaded
        // as unused.
        tex.hideFlags = HideFlags.HideAndDontSave;

        _cachedOvalSprite = Sprite.Create(
            tex,
            new Rect(0f, 0f, width, height),
            new Vector2(0.5f, 0.5f),
            100f);
        _cachedOvalSprite.hideFlags = HideFlags.HideAndDontSave;

        return _cachedOvalSprite;
    }
}

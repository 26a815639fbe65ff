/*
 * Supplies a TextMeshPro font from a settings asset loaded from Resources and cached in a static
 * field, falling back to the TMP default font when the asset or its font is missing.
 */
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "QuitConfirmSettings", menuName = "Topdown/Quit Confirm Settings")]
public class QuitConfirmSettings : ScriptableObject
{
    public TMP_FontAsset font;

    private static QuitConfirmSettings _instance;

    public static TMP_FontAsset Font
    {
        get
        {
            // If no asset is found, _instance stays null and the load is retried on every access.
            if (_instance == null)
            {
                _instance = Resources.Load<QuitConfirmSettings>("QuitConfirmSettings");
            }
            if (_instance != null && _instance.font != null)
            {
                return _instance.font;
            }
            return TMP_Settings.defaultFontAsset;
        }
    }
}

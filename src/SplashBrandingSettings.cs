/*
 * Holds studio branding for the splash screen as a project asset, with a static accessor that
 * finds it by name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SplashBrandingSettings", menuName = "Topdown/Splash Branding Settings")]
public class SplashBrandingSettings : ScriptableObject
{
    public static SplashBrandingSettings Instance
    {
        get
        {
            // Loads from a Resources folder on first use; a null result is not cached, so a
            // missing asset is retried on each call.
            if (_instance == null)
                _instance = Resources.Load<SplashBrandingSettings>("SplashBrandingSettings");
            return _instance;
        }
    }
    static SplashBrandingSettings _instance;

    public string studioName = "Example Studio";
    public string developerName = "Jane Doe";
    public Sprite logo;
    public Color accentColor = new Color(0.22f, 0.85f, 0.78f);
    public Color backgroundColor = Color.black;
}

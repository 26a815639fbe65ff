using UnityEngine;

[CreateAssetMenu(fileName = "Upgrade", menuName = "Upgrade/Upgrade Data")]
public class UpgradeData : ScriptableObject
{
    /// <summary>
    /// Identifier string. Its example values match UpgradeType names, but nothing here ties the two
    /// together.
    /// </summary>
    public string id;               // "MaxHP", "BladeCount" 등
    public string displayName;      // "최대 체력 증가"
    [TextArea(2, 4)] public string description;

    public enum UpgradeType
    {
        MaxHP,
        MoveSpeed,
        GunDamage,
        GunCooldown,
        BladeDamage,
        FieldDamage,
        FieldRange,
        BoomerangDamage,
        UnlockBlade,        // 스피닝블레이드 해금
        UnlockField,        // 도트필드 해금
        UnlockBoomerang,    // 부메랑 해금
        DashCooldown,       // 대쉬 쿨타임 감소
        ExpPickupRadius,    // 경험치 회수 범위
    }

    public UpgradeType type;
    /// <summary>
    /// The meaning of value (flat amount or percentage) depends on the type, as the examples show.
    /// </summary>
    public float value;             // 증가량 (+5 체력, +10% 데미지 등)
}

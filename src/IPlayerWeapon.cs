using UnityEngine;

/// <summary>
/// PlayerWeaponManager가 매 프레임 호출하는 무기 공통 인터페이스.
/// </summary>
public interface IPlayerWeapon
{
    /// <summary>Called by PlayerWeaponManager every frame with the player's last move direction.</summary>
    void WeaponTick(Vector2 lastMoveDir);
}

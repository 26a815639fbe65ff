using UnityEngine;

/// <summary>
/// 5개의 무기 슬롯을 관리해서 각 무기의 WeaponTick을 호출해주는 매니저.
/// - Awake에서 인스펙터에 연결된 무기 스크립트(IPlayerWeapon)를 슬롯에 채웁니다.
/// - Update에서 살아 있는 무기들의 WeaponTick을 호출합니다.
/// </summary>
public class PlayerWeaponManager : MonoBehaviour
{
    [Header("Weapon Slots (최대 5개)")]
    [Tooltip("플레이어가 들고 있는 무기 스크립트들을 넣어두는 슬롯입니다. 각각은 IPlayerWeapon을 구현해야 합니다.")]
    public MonoBehaviour[] weaponSlots = new MonoBehaviour[5];   // 유니티에서 무기 스크립트 끌어다 넣는 칸 (들고 있는 무기 줄 세우기)

    /// <summary>
    /// Only this array is ticked; weaponSlots is just the inspector view and is written back when a
    /// weapon is added.
    /// </summary>
    private IPlayerWeapon[] _weapons = new IPlayerWeapon[5];     // 실제로 WeaponTick을 호출하는 무기 목록

    [Header("Refs")]
    public PlayerControllerTopDown controller;
    private void Awake()
    {
        if (controller == null)
        {
            controller = GetComponent<PlayerControllerTopDown>();
        }

        // 인스펙터에 연결된 무기들을 _weapons 배열로 옮김
        for (int i = 0; i < weaponSlots.Length && i < _weapons.Length; i++)
        {
            // Slots whose script does not implement IPlayerWeapon are left empty and can later be
            // filled by AddWeapon.
            if (weaponSlots[i] is IPlayerWeapon weapon)
            {
                _weapons[i] = weapon;
            }
        }
    }

    /// <summary>
    /// 새로운 무기를 5개 슬롯 중 하나에 추가합니다. 이미 같은 무기가 있으면 스프라이트만 켭니다.
    /// true  : 새 무기가 실제로 장착됨
    /// false : 이미 가지고 있거나, 슬롯이 꽉 차서 빈자리가 없음
    /// </summary>
    public bool AddWeapon(MonoBehaviour weaponMb)
    {
        if (!(weaponMb is IPlayerWeapon weapon))
        {
            return false;
        }

        // 이미 같은 무기가 있는지 확인 (이미 있으면 스프라이트만 켜고 새로 장착하지 않음)
        for (int i = 0; i < _weapons.Length; i++)
        {
            // Duplicates are matched by instance, not type, so a second component of the same
            // weapon type takes its own slot.
            if (_weapons[i] == weapon)
            {
                Debug.Log("[PlayerWeaponManager] 무기 이미 등록됨: " + weaponMb.name + ", 스프라이트만 켬");
                SpriteRenderer existingSr = weaponMb.GetComponentInChildren<SpriteRenderer>(true);
                if (existingSr != null)
                {
                    existingSr.enabled = true;
                    Debug.Log("[PlayerWeaponManager] 기존 SpriteRenderer 활성화: " + existingSr.gameObject.name);
                }
                else
                {
                    Debug.LogWarning("[PlayerWeaponManager] 기존 무기에서 SpriteRenderer를 찾지 못함: " + weaponMb.name);
                }
                return false;
            }
        }

        // 배열에서 빈자리(null)를 처음부터 차례로 찾기
        for (int i = 0; i < _weapons.Length; i++)
        {
            if (_weapons[i] == null)
            {
                _weapons[i] = weapon;
                // Guards an inspector array shorter than five.
                if (i < weaponSlots.Length)
                {
                    weaponSlots[i] = weaponMb;
                }
                // 무기 장착 시 비주얼(SpriteRenderer) 켜기
                SpriteRenderer sr = weaponMb.GetComponentInChildren<SpriteRenderer>(true);
                if (sr != null)
                {
                    sr.enabled = true;
                    Debug.Log("[PlayerWeaponManager] 새 무기 등록 + SpriteRenderer 활성화: " + weaponMb.name + " / " + sr.gameObject.name);
                }
                else
                {
                    Debug.LogWarning("[PlayerWeaponManager] 새 무기에 SpriteRenderer 없음: " + weaponMb.name);
                }
                return true; // 실제로 새 무기 장착
            }
        }

        // 슬롯이 모두 차서 새 무기를 넣지 못함
        return false;
    }

    /// <summary>
    /// _weapons에 있는 무기들에게만 WeaponTick을 합니다.
    /// </summary>
    private void Update()
    {
        // Without a controller no weapon ticks at all, since every weapon needs the move
        // direction.
        if (controller == null)
        {
            return;
        }

        Vector2 lastMoveDir = controller.LastMoveDir;

        for (int i = 0; i < _weapons.Length; i++)
        {
            // A disabled weapon (e.g. after death) is skipped, as Unity skips a disabled Update.
            if (_weapons[i] != null && ((MonoBehaviour)_weapons[i]).enabled)
            {
                _weapons[i].WeaponTick(lastMoveDir);
            }
        }
    }

    // ------------------- 슬롯 관련 헬퍼 -------------------

    /// <summary>
    /// 슬롯 안에 T 타입의 무기가 이미 존재하는지 확인합니다. 예: HasWeapon&lt;SpinningBlade&gt;()
    /// </summary>
    public bool HasWeapon<T>() where T : MonoBehaviour, IPlayerWeapon
    {
        for (int i = 0; i < _weapons.Length; i++)
        {
            if (_weapons[i] is T)
            {
                return true;
            }
        }

        return false;
    }
}

/*
 * Base component for a character's weapon. It holds tuning values, ammo and timers, and gates
 * firing through TryShoot. Subclasses supply the hit logic (Attack), projectile spawning
 * (GenerateProjectileCoroutine) and blast handling (OnProjectileExplode). Awake binds to the
 * character components on the parent transform and replaces serialized tuning with a server config
 * matched by show name, then calls GetConfig. Update refills the cooldown and LateUpdate charges
 * the pre-delay while firing is attempted. TryShoot calls Attack only when the previous-weapon
 * delay is over, the pre-delay is charged, ground contact holds if required, the muzzles are clear
 * and the cooldown is full.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Weapon : MonoBehaviour
{
    [SerializeField]
    protected Transform weaponVisual;
    [SerializeField]
    protected List<Transform> weaponVisualMuzzles = null;
    [SerializeField]
    protected Transform ProjectilePrefab = null;
    [SerializeField]
    protected bool isKnockbackWeapon = false;
    [SerializeField]
    protected AttackMethod attackMethodToShow;

    public Transform FirstWeaponVisualLeftGrip;
    public Transform FirstWeaponVisualRightGrip;
    public bool isIKWeapon;
    public bool isMechWeapon;

    [SerializeField]
    string weaponShowName = string.Empty;
    /// <summary>
    /// Seconds of fire attempts needed before the first shot. preDelayPassed builds toward it in
    /// LateUpdate, and ResetAmmo sets it back to 0.
    /// </summary>
    [SerializeField]
    private float preDelay;
    private float preDelayPassed;
    /// <summary>
    /// Set by every TryShoot call and cleared at the end of each LateUpdate, so the pre-delay
    /// charges only on frames in which firing was attempted.
    /// </summary>
    private bool isRecentllyTriedToFire;
    /// <summary>
    /// Lock-out in seconds carried over from another weapon. While it is above 0, TryShoot fails
    /// and the pre-delay does not charge.
    /// </summary>
    private float preDelayByPreviousWeapon;
    [SerializeField]
    private float postDelay;
    [SerializeField]
    protected float timeBetweenShotsInBurst = 0.05f;
    [SerializeField]
    private bool canFireOnAir = true;
    [SerializeField]
    protected float coolTime = 0.5f;
    [SerializeField]
    private int damage = 10;
    [SerializeField]
    protected float range = 1f;
    [SerializeField]
    protected float knockbackHorizontalPower = 5f;
    [SerializeField]
    protected float knockbackVerticalPower = 5f;
    [SerializeField]
    private string ammoItem = "None";
    [SerializeField]
    protected string animationName = "Rifle";
    [SerializeField]
    private int maxAmmo = -1;
    private int ammo;
    [SerializeField]
    private int ammoUsePerAttack = 1;
    [SerializeField]
    private AudioSource firingAudioSource;
    protected float coolTimePassed;

    protected CharacterInventory ownerInventory;
    protected CharacterState ownerState;
    protected CharacterTeam ownerTeam;
    protected CharacterMovement ownerMovement;
    protected CharacterAI ownerAI;
    protected CharacterExpInBattle ownerExpInBattle;
    protected WeaponDetailConfig weaponDetailConfig;

    int layerMask;
    bool isRecoil = false;
    public Vector3 RecoilDirection = new Vector3();

    public string WeaponShowName
    {
        get
        {
            return weaponShowName;
        }
    }

    public Transform WeaponVisual
    {
        get
        {
            return weaponVisual;
        }
    }

    public Transform FirstWeaponVisualMuzzle
    {
        get
        {
            if (weaponVisualMuzzles.Count > 0)
                return weaponVisualMuzzles[0];
            else
                return null;
        }
    }

    public float PreDelayByPreviousWeapon
    {
        get
        {
            return preDelayByPreviousWeapon;
        }
        set
        {
            preDelayByPreviousWeapon = value;
        }
    }

    public float PostDelay
    {
        get
        {
            return postDelay;
        }
    }

	public int Damage {
		get {
			if (ownerExpInBattle != null && ownerExpInBattle.enhanceWeaponPower.ContainsKey (this.AmmoItem)) {
				// The bonus is a fraction of base damage and is truncated: base 10 with a 0.25
				// bonus for this ammo item gives 10 + (int)2.5 = 12.
				return damage + (int)(damage * ownerExpInBattle.enhanceWeaponPower [this.AmmoItem]);
			}

			return damage;
		}
        
        set {
			damage = value;
		}
    }

    public string AmmoItem
    {
        get
        {
            return ammoItem;
        }
    }

    public string AnimationName
    {
        get
        {
            return animationName;
        }
    }

	public int MaxAmmo {
		get {
			if (ownerExpInBattle != null && ownerExpInBattle.enhanceAmmo.ContainsKey (this.AmmoItem)) {
				// The ammo bonus is added to the base maximum as a flat count.
				return maxAmmo + ownerExpInBattle.enhanceAmmo [this.AmmoItem];
			}

			return maxAmmo;
		}

		set {
			maxAmmo = value;
		}
	}

    public int Ammo
    {
        get
        {
            return ammo;
        }
    }

    public CharacterInventory OwnerInventory
    {
        get
        {
            return ownerInventory;
        }

        set
        {
            ownerInventory = value;
        }
    }

    public CharacterState OwnerState
    {
        get
        {
            return ownerState;
        }

        set
        {
            ownerState = value;
        }
    }

    public CharacterTeam OwnerTeam
    {
        get
        {
            return ownerTeam;
        }

        set
        {
            ownerTeam = value;
        }
    }    

    void Awake()
    {
        // The weapon must be a child of the character object, because every owner component is
        // read from its parent.
        ownerInventory = transform.parent.GetComponent<CharacterInventory>();
        ownerMovement = transform.parent.GetComponent<CharacterMovement>();
        ownerAI = transform.parent.GetComponent<CharacterAI>();        
        ownerState = transform.parent.GetComponent<CharacterState>();
        ownerTeam = transform.parent.GetComponent<CharacterTeam>();
        ownerExpInBattle = transform.parent.GetComponent<CharacterExpInBattle>();

        // Config values replace inspector values only when an entry has the same weapon name;
        // GetConfig also runs only in that case.
        weaponDetailConfig = ServerNetworkManager.Instance.WeaponDetailBundleList.Find(w => w.weapon_name == WeaponShowName);
        if (weaponDetailConfig != null)
        {
            coolTime = weaponDetailConfig.cool_time;
            damage = weaponDetailConfig.damage;
            knockbackHorizontalPower = weaponDetailConfig.knockback_horizontal_power;
            knockbackVerticalPower = weaponDetailConfig.knockback_vertical_power;
            maxAmmo = weaponDetailConfig.max_ammo;
            postDelay = weaponDetailConfig.post_delay;
            preDelay = weaponDetailConfig.pre_delay;
            isKnockbackWeapon = weaponDetailConfig.knockback_type;
            GetConfig();
        }
    }

    protected virtual void GetConfig()
    {

    }

    // Use this for initialization
    void Start ()
    {
        // Starting with a full cooldown lets the first shot fire without waiting coolTime.
        coolTimePassed = coolTime;
        preDelayPassed = 0f;

        // Occlusion rays ignore the Character, Explosive and Ignore Raycast layers, so characters
        // and explosives never block a muzzle.
        layerMask = ~(1 << LayerMask.NameToLayer("Character") | 1 << LayerMask.NameToLayer("Explosive") | 1 << LayerMask.NameToLayer("Ignore Raycast"));
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (coolTimePassed < coolTime)
            coolTimePassed += Time.deltaTime;
        else
            coolTimePassed = coolTime;
    }

    void LateUpdate()
    {
        if(preDelayByPreviousWeapon > 0)
        {
            preDelayByPreviousWeapon -= Time.deltaTime;
            preDelayByPreviousWeapon = Mathf.Max(preDelayByPreviousWeapon, 0);
        }
        // The pre-delay charges only after the previous weapon's lock-out has run out, and only on
        // frames with a fire attempt. It is clamped at preDelay.
        if (preDelayByPreviousWeapon <= 0 && isRecentllyTriedToFire)
        {
            if (preDelayPassed < preDelay)
                preDelayPassed += Time.deltaTime;
            else
                preDelayPassed = preDelay;
        }
        
        isRecentllyTriedToFire = false;
    }

    public void ShowWeaponVisual()
    {
        if (weaponVisual != null)
            weaponVisual.gameObject.SetActive(true);
    }

    public void HideWeaponVisual()
    {
        if (weaponVisual != null)
            weaponVisual.gameObject.SetActive(false);        
    }

    IEnumerator Recoil()
    {
        if (weaponVisual != null && !isRecoil)
        {
            // The flag stops recoils from overlapping. The visual moves back by RecoilDirection
            // once and returns by the same amount 0.1 seconds later.
            isRecoil = true;
            weaponVisual.transform.localPosition -= RecoilDirection;

            yield return new WaitForSeconds(0.1f);

            isRecoil = false;
            weaponVisual.transform.localPosition += RecoilDirection;
        }
    }

    public void ResetAmmo()
    {
        ammo = MaxAmmo;
        preDelayPassed = 0;
    }

    public void UseAmmo()
    {
        // Ammo is spent only when a full per-attack amount remains: with 1 left and 2 per attack,
        // the count stays at 1.
        if(ammo >= ammoUsePerAttack)
            ammo -= ammoUsePerAttack;
    }

    public void EmptyAmmo()
    {
        // A MaxAmmo of -1 leaves the ammo count untouched.
        if(MaxAmmo != -1)
            ammo = 0;
    }

    public bool TryShoot(bool skipOcclusionCheck = false)
    {
        // Set before any check, so a blocked attempt still counts toward charging the pre-delay.
        isRecentllyTriedToFire = true;

        if (preDelayByPreviousWeapon > 0)
            return false;

        if (preDelayPassed < preDelay)
            return false;

        // Firing in the air is blocked only when both the movement and the AI report being off the
        // ground.
        if (!canFireOnAir && !ownerMovement.IsOnGround && !ownerAI.IsNavOnGround)
            return false;

        if (!skipOcclusionCheck && CheckOccluded())
            return false;

        // Only a successful Attack restarts the cooldown. Projectiles are spawned separately
        // through GenerateProjectile.
        if (coolTime <= coolTimePassed)
        {
            Attack();
            coolTimePassed = 0;

            return true;
        }

        return false;
    }

    public bool CheckOccluded()
    {
        foreach (Transform muzzle in weaponVisualMuzzles)
        {
            // Each ray starts at the owner's centre, raised to the muzzle height, and stops at 99%
            // of the way to the muzzle. Anything on a masked-in layer between body and muzzle
            // counts as occlusion. With no muzzles, nothing is occluded.
            Vector3 rayOrigin = new Vector3(ownerInventory.transform.position.x, muzzle.transform.position.y, ownerInventory.transform.position.z);
            RaycastHit hit;
            Vector3 direction = muzzle.transform.position - rayOrigin;
            Physics.Raycast(rayOrigin, direction, out hit, direction.magnitude * 0.99f, layerMask);
            if (hit.transform != null)
            {
                return true;

            }
        }

        return false;
    }

    public bool CheckReachable(Vector3 fromPosition, Vector3 fromOffset, Transform toTransform, Vector3 toOffset)
    {
        RaycastHit hit;
        Vector3 direction = ((toTransform.position + toOffset)  - (fromPosition + fromOffset)).normalized;
        // The ray starts 0.01 along the direction from the offset source point, uses no layer mask
        // and reaches 100 units. Only a first hit on the target transform itself counts, not a hit
        // on a child collider.
        Physics.Raycast((fromPosition + fromOffset) + (direction * 0.01f), direction, out hit, 100);

        if (hit.transform == toTransform)
            return true;

        return false;
    }

    protected static Quaternion RemoveXAngle(Quaternion original)
    {
        Vector3 angle = original.eulerAngles;
        return Quaternion.Euler(0, angle.y, angle.z);
    }

    protected static Vector3 RemoveYAxis(Vector3 original)
    {
        return new Vector3(original.x, 0, original.z);
    }

    protected virtual void Attack()
    {

    }

    public void GenerateProjectile(bool isLocal)
    {
        if(firingAudioSource != null)
            firingAudioSource.Play();
        // The sound plays at once. The subclass coroutine receives isLocal and decides what only
        // the local shooter does, such as subscribing to blast damage.
        StartCoroutine(GenerateProjectileCoroutine(isLocal));
    }

    protected virtual IEnumerator GenerateProjectileCoroutine(bool isLocal)
    {
        yield return null;
    }

    public void ApplyRecoil()
    {
        StartCoroutine(Recoil());
    }

    protected virtual void OnProjectileExplode(Vector3 positionOfExplosion)
    {

    }
}

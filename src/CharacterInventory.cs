/*
 * Keeps a character's weapon list and the selected weapon index, which lives in a Photon player
 * property so every client agrees on it. The owner fires through UseWeapon, and each shot is
 * broadcast so every client spawns the projectile and plays Fire. Ammo pickups refill one weapon,
 * empty the rest and write the new index. Each property change schedules a visual and animation
 * refresh delayed by the new weapon's PreDelayByPreviousWeapon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public class CharacterInventory : Photon.PunBehaviour {

	/// <summary>
	/// A weapon's index in this list is the ID stored in properties and sent in RPCs.
	/// </summary>
	public List<Weapon> weaponList = new List<Weapon>();
	private int currentWeaponId = -1;
	private Weapon currentWeapon;

	private CharacterAnimation characterAnimation;
	private CharacterState characterState;

	/// <summary>
	/// -1 means the index is not loaded yet, so the first access reads it from the owner's
	/// properties.
	/// </summary>
	public int CurrentWeaponId {
		get {
			if (currentWeaponId == -1) {
				currentWeaponId = photonView.owner.GetCurrentWeapon(characterState.characterID);
			}
			return currentWeaponId;
		}
	}
	public Weapon CurrentWeapon {
		get {
			return currentWeapon;
		}
	}
	public PhotonPlayer OwnerPlayer {
		get { return photonView.owner; }
	}

	void Awake () {
		characterAnimation = GetComponent<CharacterAnimation>();
		characterState = GetComponent<CharacterState>();
	}

	/// <summary>
	/// The owner starts with the "Default" ammo item. All clients show the stored weapon.
	/// </summary>
	public override void OnPhotonInstantiate(PhotonMessageInfo info) {
		if (photonView.isMine) {
			DecentralizedAddAmmo("Default");
		}
		RefreshWeaponVisualAndAnimation();
	}

	public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) {
		PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
		ExitGames.Client.Photon.Hashtable props = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;
		if (player == null || props == null) {
			return;
		}

		if (photonView.owner == player) {
			if (props.ContainsKey("inventory" + characterState.characterID.ToString())) {
				currentWeaponId = photonView.owner.GetCurrentWeapon(characterState.characterID);
				StartCoroutine(RefreshWeaponVisualAndAnimationAfter(weaponList[currentWeaponId].PreDelayByPreviousWeapon));
			}
		}
	}

	/// <summary>
	/// A mech weapon fires every mech weapon whose TryShoot succeeds, each with its own RPC. If the
	/// current weapon is then empty, the character switches to the last non-mech weapon that still
	/// has ammo. The old weapon's post-delay becomes the new one's pre-delay, which delays the
	/// refresh.
	/// </summary>
	public void UseWeapon() {
		if (!photonView.isMine) {
			return;
		}

		int weaponId = CurrentWeaponId;
		if (weaponList[weaponId].isMechWeapon) {
			for (int i = 0; i < weaponList.Count; i++) {
				if(weaponList[i].isMechWeapon && weaponList[i].TryShoot(false)) {
					UseAmmo(weaponList[i]);
					photonView.RPC("RPCUseWeaponGenerateProjectile", PhotonTargets.All, i);
				}
			}
		} else {
			if (weaponList[weaponId].TryShoot(false)) {
				UseAmmo(weaponList[weaponId]);
				photonView.RPC("RPCUseWeaponGenerateProjectile", PhotonTargets.All, weaponId);
			}
		}

		if (!CheckAmmo(weaponList[weaponId])) {
			int prevWeaponId = weaponId;
			List<Weapon> weaponWithAmmo = weaponList.Where(n => CheckAmmo(n) == true).ToList();
			weaponId = weaponList.IndexOf(weaponWithAmmo.Last(n => !n.isMechWeapon));
			weaponList[weaponId].PreDelayByPreviousWeapon = weaponList[prevWeaponId].PostDelay;
			PhotonNetwork.player.SetCurrentWeapon(characterState.characterID, weaponId);
		}
	}

	public void AddAmmo (string itemToAdd) {
		photonView.RPC("RPCAddAmmo", photonView.owner, itemToAdd);
	}

	void UseAmmo (Weapon weaponToUse) {
		if (weaponToUse.Ammo <= 0) {
			return;
		}

		weaponToUse.UseAmmo();
	}

	/// <summary>
	/// An Ammo of -1 counts as unlimited.
	/// </summary>
	bool CheckAmmo (Weapon weaponToUse) {
		if (weaponToUse.Ammo == -1 || weaponToUse.Ammo >= 1) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// While the current weapon is a mech weapon, the other mech weapons stay visible too. Fire is
	/// reset so a queued shot trigger does not play after the swap.
	/// </summary>
	void RefreshWeaponVisualAndAnimation() {
		currentWeapon = weaponList[photonView.owner.GetCurrentWeapon(characterState.characterID)];

		foreach (Weapon weapon in weaponList) {
			if (weapon != currentWeapon) {
				if (currentWeapon.isMechWeapon && weapon.isMechWeapon) {
					weapon.ShowWeaponVisual ();
				} else {
					weapon.HideWeaponVisual();
				}	
			} 
		}
		currentWeapon.ShowWeaponVisual();
		
		characterAnimation.SetHandIKTarget(currentWeapon);
		
		if (!currentWeapon.isMechWeapon) {
			characterAnimation.SetTrigger("Swap_" + currentWeapon.AnimationName);
		}
		
		characterAnimation.ResetTrigger("Fire");
	}
	
	/// <summary>
	/// With a zero delay there is no yield, so the refresh runs inside the StartCoroutine call.
	/// </summary>
	IEnumerator RefreshWeaponVisualAndAnimationAfter(float after) {
		if (after != 0) {
			yield return new WaitForSeconds(after);
		}
		
		RefreshWeaponVisualAndAnimation();
	}

	[PunRPC]
	void RPCUseWeaponGenerateProjectile (int weaponId) {
		if (weaponId < 0 || weaponId >= weaponList.Count) {
			return;
		}
		weaponList[weaponId].GenerateProjectile(photonView.isMine);
		weaponList[weaponId].ApplyRecoil();
		characterAnimation.SetTrigger("Fire");
	}

	[PunRPC]
	void RPCAddAmmo (string itemToAdd) {}
	/// <summary>
	/// Ignored on a mech. The weapon whose AmmoItem matches is refilled and all others are emptied,
	/// and the last match wins. A zero pre-delay makes the visual swap immediate, and picking a
	/// mech weapon puts the character ON_MECH.
	/// </summary>
	public void DecentralizedAddAmmo (string itemToAdd) {
		if (characterState.CurrentState == CharacterStateType.ON_MECH) {
			return;
		}
		
		Weapon newCurrentWeapon = null;
		foreach (Weapon weapon in weaponList) {
			if (weapon.AmmoItem == itemToAdd) {
				weapon.ResetAmmo();
				newCurrentWeapon = weapon;
			} else {
				weapon.EmptyAmmo();
			}
		}
		PhotonNetwork.player.SetCurrentWeapon(characterState.characterID, weaponList.IndexOf(newCurrentWeapon));
		newCurrentWeapon.PreDelayByPreviousWeapon = 0f;
		if (newCurrentWeapon.isMechWeapon) {
			characterState.ChangeState(CharacterStateType.ON_MECH);
		}
	}
}

/*
 * At network instantiation, applies the bonus table in instantiationData[1] a single time. Each
 * key is routed to weapon damage, health, heal, extra HP time, move speed or ammo.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon;

[RequireComponent(typeof(CharacterHealth))]
[RequireComponent(typeof(CharacterInventory))]
[RequireComponent(typeof(CharacterMovement))]
public class CharacterStat : PunBehaviour 
{
    public bool isInited = false;
	
	private CharacterHealth characterHealth;
    
    private CharacterInventory characterInventory;
	
	private CharacterMovement characterMovement;
	
	private void Awake() 
	{
		characterHealth = GetComponent<CharacterHealth>();
        
        characterInventory = GetComponent<CharacterInventory>();
		
		characterMovement = GetComponent<CharacterMovement>();
	}

	public override void OnPhotonInstantiate(PhotonMessageInfo info)
	{
        ApplyModel((Dictionary<string, int>) photonView.instantiationData[1]);
	}
	
	private void ApplyModel(Dictionary<string, int> bonusList) 
	{
        // isInited makes any repeated call a no-op, so bonuses never stack from a second apply.
        if (this.isInited) return;
        this.isInited = true;

        foreach(KeyValuePair<string, int> bonus in bonusList) {
            if (bonus.Key == "bonus_attack") {
                foreach (Weapon weapon in characterInventory.weaponList) {
                    // This is a percentage increase: damage 50 with bonus 20 becomes 50 * 120 /
                    // 100 = 60.
                    weapon.Damage = (weapon.Damage * (100 + bonus.Value) / 100);
                }
            } else if (bonus.Key == "bonus_hp") {
                characterHealth.ApplyBonusHP(bonus.Value);
            } else if (bonus.Key == "bonus_heal") {
                characterHealth.ApplyBonusHeal(bonus.Value);
            }else if (bonus.Key == "bonus_mech_time") {
                characterHealth.ApplyBonuAdditionalHPTime(bonus.Value);
            }else if (bonus.Key == "bonus_speed") {
				characterMovement.ApplyBonusSpeed(bonus.Value);
			} else {
                // Any other key is treated as an ammo bonus. Its first 11 characters are dropped
                // and the rest is matched case-insensitively against each weapon's AmmoItem.
                string weaponName = bonus.Key.Substring(11); //replace 'bonus_ammo_'
                foreach (Weapon weapon in characterInventory.weaponList) {
                    if (weapon.AmmoItem.ToLower() == weaponName.ToLower()) {
                        weapon.MaxAmmo = weapon.MaxAmmo + bonus.Value;
                    }

                    // Every mine weapon's allowed count is reset to its MaxAmmo on each ammo key,
                    // whether or not that key matched it.
                    if (weapon is WeaponMine) {
                        (weapon as WeaponMine).AllowedMineCount = weapon.MaxAmmo;
                    }
                }
            }
        }
	}
}

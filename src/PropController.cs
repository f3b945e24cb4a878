/*
 * Handles four kinds of scene props: medical kits, experience boxes, random item boxes and
 * explosives. Each networked path has a public method that sends an RPC to the master client. The
 * master finds the prop by Identifier, drops repeat requests through a per-prop flag, broadcasts a
 * visual RPC, applies the effect, then destroys the prop and asks SpawnController to queue its
 * respawn. The Decentralized variants run only on the target player's own client. They send no
 * RPC, use a separate flag, spawn a pooled effect locally, apply a local-only change, and for kits
 * and item boxes hide the renderers instead of destroying the object.
 */
using UnityEngine;

public class PropController : Photon.PunBehaviour {

  private SpawnController spawnController;
  private TeamController teamController;

  [SerializeField]
  private float knockbackHorizontalPower = 5f;
  [SerializeField]
  private float knockbackVerticalPower = 7f;

  /// <summary>
  /// Both controllers are looked up once here; the master-side handlers later use spawnController
  /// for respawns and teamController for team score, so they must exist in the scene before this
  /// object wakes.
  /// </summary>
  void Awake() {
    spawnController = FindObjectOfType<SpawnController> ();
    teamController = FindObjectOfType<TeamController> ();
  }

  #region Medical Kit
  /// <summary>
  /// Scans every MedicalKit in the scene on each call and returns the first whose Identifier
  /// matches, or null when none does, so identifiers are expected to be unique among live kits.
  /// </summary>
  public MedicalKit MedicalKitWithIdentifier(int identifier) {
    MedicalKit[] objs = FindObjectsOfType<MedicalKit>();
    foreach(MedicalKit obj in objs) {
      if(obj.Identifier == identifier) {
        return obj;
      }
    }
    return null;
  }

  /// <summary>
  /// Only the player's ID goes over the network, because the master resolves the target by
  /// comparing against PhotonNetwork.playerList IDs.
  /// </summary>
  public void Heal(int identifier, PhotonPlayer targetPlayer, int targetPlayerCharacterID) {
    photonView.RPC ("RPCHeal", PhotonTargets.MasterClient, identifier, targetPlayer.ID, targetPlayerCharacterID);
  }

  /// <summary>
  /// Called only from RPCHeal on the master after the kit has been claimed, so every client
  /// receives one visual call per kit pickup.
  /// </summary>
  void HealVisual(int identifier, int targetPlayer, int targetPlayerCharacterID) {
    photonView.RPC ("RPCHealVisual", PhotonTargets.All, identifier, targetPlayer, targetPlayerCharacterID);
  }

  [PunRPC]
  private void RPCHeal(int identifier, int targetPlayer, int targetPlayerCharacterID) {
    // Keeps the master as the single authority; a non-master that receives this RPC does nothing.
    if (!PhotonNetwork.isMasterClient) {
      return;
    }
    MedicalKit obj = MedicalKitWithIdentifier (identifier);
    if (obj == null) {
      // Not exist, cancel
      return;
    }
    // Two players touching the same kit both send a request; the first sets isHealing, so the
    // second is dropped here instead of healing twice.
    if (obj.isHealing) {
      // Already triggerd
      return;
    }

    // The flag is set before any healing or destruction so that any later request for this
    // identifier, including one arriving before the destroy takes effect, hits the check above.
    obj.isHealing = true;
    HealVisual (identifier, targetPlayer, targetPlayerCharacterID);

    foreach(PhotonPlayer player in PhotonNetwork.playerList) {
      if(player.ID == targetPlayer) {
        // A character ID of 0 means the player's own character, stored as a GameObject in
        // TagObject; any other ID heals every CharacterState whose characterID matches, whoever
        // owns it.
        if(targetPlayerCharacterID == 0) {
          ((GameObject)player.TagObject).GetComponent<CharacterHealth>().ReceiveHeal(obj.healAmount);
        } else {
          CharacterState[] playerCharacters = FindObjectsOfType<CharacterState>();
          foreach (CharacterState ch in playerCharacters) {
            if (ch.characterID == targetPlayerCharacterID) {
              ch.GetComponent<CharacterHealth>().ReceiveHeal(obj.healAmount);
            }
          }
        }
      }
    }

    // Remove object from synchronization list and destroy it
    PhotonNetwork.Destroy(obj.gameObject);
    // The same identifier is handed to the spawner so the respawned kit can be found again by
    // MedicalKitWithIdentifier.
    spawnController.LetMedicalKitWaitForRespawn(identifier);
  }

  [PunRPC]
  private void RPCHealVisual(int identifier, int targetPlayer, int targetPlayerCharacterID) {
  }

  public void DecentralizedHeal(int identifier, PhotonPlayer targetPlayer, int targetPlayerCharacterID) {
    // Compares against the local player, so on every other client this is a no-op and each client
    // only changes its own character's HP.
    if (PhotonNetwork.player != targetPlayer) {
      return;
    }

    MedicalKit obj = MedicalKitWithIdentifier (identifier);
    if (obj == null) {
      // Not exist, cancel
      return;
    }
    // Uses isDecentralizedHealing rather than isHealing, so this local path and the master path
    // each guard only against their own repeats.
    if (obj.isDecentralizedHealing) {
      // Already triggerd
      return;
    }

    obj.isDecentralizedHealing = true;
    // The effect is spawned before the HP change; the identifier lookup inside it still finds the
    // kit because nothing has been hidden yet.
    DecentralizedHealVisual (identifier, targetPlayer.ID, targetPlayerCharacterID);

    foreach(PhotonPlayer player in PhotonNetwork.playerList) {
      if(player.ID == targetPlayer.ID) {
        if(targetPlayerCharacterID == 0) {
          ((GameObject)player.TagObject).GetComponent<CharacterHealth>().DecentralizedAddHP(obj.healAmount);
        } else {
          CharacterState[] playerCharacters = FindObjectsOfType<CharacterState>();
          foreach (CharacterState ch in playerCharacters) {
            if (ch.characterID == targetPlayerCharacterID) {
              ch.GetComponent<CharacterHealth>().DecentralizedAddHP(obj.healAmount);
            }
          }
        }
      }
    }

    // Unable it
    // Currently disable instead of destroy due to animation clips for effect objects
    // to prevent the animation events are not able to execute
    foreach (var rend in obj.GetComponentsInChildren<Renderer>()) {
      // Only visibility changes; the kit object and its components remain, and the
      // isDecentralizedHealing flag is what stops it from healing again on this client.
      rend.enabled = false;
    }
  }

  /// <summary>
  /// Looks the kit up again and spawns its pooled HPAddEffectPrefab with no rotation at the
  /// target's position; it relies on its caller having already confirmed the kit exists.
  /// </summary>
  private void DecentralizedHealVisual(int identifier, int targetPlayer, int targetPlayerCharacterID) {
    MedicalKit obj = MedicalKitWithIdentifier (identifier);

    foreach(PhotonPlayer player in PhotonNetwork.playerList) {
      if(player.ID == targetPlayer) {
        if(targetPlayerCharacterID == 0) {
          // For a character ID of 0 the effect goes to the position of the player's TagObject
          // character.
          Transform newHPAddEffectObj = QuickPool.PoolsManager.Spawn (obj.HPAddEffectPrefab.gameObject, ((GameObject)player.TagObject).transform.position, Quaternion.Euler(0f, 0f, 0f)).transform;
        } else {
          CharacterState[] playerCharacters = FindObjectsOfType<CharacterState>();
          foreach (CharacterState ch in playerCharacters) {
            // Every character with a matching characterID gets its own effect instance.
            if (ch.characterID == targetPlayerCharacterID) {
              Transform newHPAddEffectObj = QuickPool.PoolsManager.Spawn (obj.HPAddEffectPrefab.gameObject, ch.transform.position, Quaternion.Euler(0f, 0f, 0f)).transform;
            }
          }
        }
      }
    }
  }
  #endregion

  #region Exp in battle
  /// <summary>
  /// Same linear lookup as for kits: first ExpInBattle with the matching Identifier, or null.
  /// </summary>
  public ExpInBattle ExpInBattleWithIdentifier(int identifier) {
    ExpInBattle[] objs = FindObjectsOfType<ExpInBattle>();
    foreach(ExpInBattle obj in objs) {
      if(obj.Identifier == identifier) {
        return obj;
      }
    }
    return null;
  }

  /// <summary>
  /// Mirrors Heal: only the player ID and character ID travel to the master.
  /// </summary>
  public void ExpInBattle(int identifier, PhotonPlayer targetPlayer, int targetPlayerCharacterID) {
    photonView.RPC ("RPCExpInBattle", PhotonTargets.MasterClient, identifier, targetPlayer.ID, targetPlayerCharacterID);
  }

  void ExpInBattleVisual(int identifier, int targetPlayer, int targetPlayerCharacterID) {
    photonView.RPC ("RPCExpInBattleVisual", PhotonTargets.All, identifier, targetPlayer, targetPlayerCharacterID);
  }

  [PunRPC]
  private void RPCExpInBattle(int identifier, int targetPlayer, int targetPlayerCharacterID) {
    // Master-only, as with healing, so experience and team score are granted once per box.
    if (!PhotonNetwork.isMasterClient) {
      return;
    }
    ExpInBattle obj = ExpInBattleWithIdentifier (identifier);
    if (obj == null) {
      // Not exist, cancel
      return;
    }
    // A repeat request for a box already being collected is dropped because isReceivingExp was set
    // by the first.
    if (obj.isReceivingExp) {
      // Already triggerd
      return;
    }

    obj.isReceivingExp = true;
    ExpInBattleVisual (identifier, targetPlayer, targetPlayerCharacterID);

    foreach(PhotonPlayer player in PhotonNetwork.playerList) {
      if(player.ID == targetPlayer) {
        // Character ID 0 again selects the player's own character through TagObject.
        if(targetPlayerCharacterID == 0) {
          ((GameObject)player.TagObject).GetComponent<CharacterExpInBattle>().ReceiveExpInBattle(CharacterExpInBattle.ReceiveExpType.FROM_EXP_BOX,obj.expAmount);
          // Besides the experience, the receiving character's team score rises by
          // reward_score_cultivate from the server's constant config; the team enum is cast to int
          // for TeamController.
          teamController.IncrementScoreForMyTeam((int)((GameObject)player.TagObject).GetComponent<CharacterTeam>().Team, ServerNetworkManager.Instance.gameConstantConfig.reward_score_cultivate);
        } else {
          CharacterState[] playerCharacters = FindObjectsOfType<CharacterState>();
          foreach (CharacterState ch in playerCharacters) {
            if (ch.characterID == targetPlayerCharacterID) {
              ch.GetComponent<CharacterExpInBattle>().ReceiveExpInBattle(CharacterExpInBattle.ReceiveExpType.FROM_EXP_BOX,obj.expAmount);
              // When several characters share the ID, each one gets experience and adds the reward
              // to its own team.
              teamController.IncrementScoreForMyTeam((int)ch.GetComponent<CharacterTeam>().Team, ServerNetworkManager.Instance.gameConstantConfig.reward_score_cultivate);
            }
          }
        }
      }
    }

    // Remove object from synchronization list and destroy it
    PhotonNetwork.Destroy(obj.gameObject);
    // The box is destroyed for everyone and the spawner is told which identifier to bring back.
    spawnController.LetExpInBattleWaitForRespawn(identifier);
  }

  [PunRPC]
  private void RPCExpInBattleVisual(int identifier, int targetPlayer, int targetPlayerCharacterID) {
  }

  public void DecentralizedExpInBattle(int identifier, PhotonPlayer targetPlayer, int targetPlayerCharacterID) {
    // Runs only on the client of the player who collected the box.
    if (PhotonNetwork.player != targetPlayer) {
      return;
    }

    ExpInBattle obj = ExpInBattleWithIdentifier (identifier);
    if (obj == null) {
      // Not exist, cancel
      return;
    }
    // isDecentralizedReceivingExp guards this local path separately from the master flag.
    if (obj.isDecentralizedReceivingExp) {
      // Already triggerd
      return;
    }

    obj.isDecentralizedReceivingExp = true;
    // The effect is spawned before the local experience is added.
    DecentralizedExpInBattleVisual (identifier, targetPlayer.ID, targetPlayerCharacterID);

    foreach(PhotonPlayer player in PhotonNetwork.playerList) {
      if(player.ID == targetPlayer.ID) {
        if(targetPlayerCharacterID == 0) {
          ((GameObject)player.TagObject).GetComponent<CharacterExpInBattle>().DecentralizedAddExpInBattle(CharacterExpInBattle.ReceiveExpType.FROM_EXP_BOX,obj.expAmount);
        } else {
          CharacterState[] playerCharacters = FindObjectsOfType<CharacterState>();
          foreach (CharacterState ch in playerCharacters) {
            if (ch.characterID == targetPlayerCharacterID) {
              ch.GetComponent<CharacterExpInBattle>().DecentralizedAddExpInBattle(CharacterExpInBattle.ReceiveExpType.FROM_EXP_BOX,obj.expAmount);
            }
          }
        }
      }
    }
  }

  private void DecentralizedExpInBattleVisual(int identifier, int targetPlayer, int targetPlayerCharacterID) {
    // Spawns the box's HPAddEffectPrefab at the target, the same field name the medical kit uses
    // for its effect.
    ExpInBattle obj = ExpInBattleWithIdentifier (identifier);

    foreach(PhotonPlayer player in PhotonNetwork.playerList) {
      if(player.ID == targetPlayer) {
        if(targetPlayerCharacterID == 0) {
          Transform newHPAddEffectObj = QuickPool.PoolsManager.Spawn (obj.HPAddEffectPrefab.gameObject, ((GameObject)player.TagObject).transform.position, Quaternion.Euler(0f, 0f, 0f)).transform;
        } else {
          CharacterState[] playerCharacters = FindObjectsOfType<CharacterState>();
          foreach (CharacterState ch in playerCharacters) {
            if (ch.characterID == targetPlayerCharacterID) {
              Transform newHPAddEffectObj = QuickPool.PoolsManager.Spawn (obj.HPAddEffectPrefab.gameObject, ch.transform.position, Quaternion.Euler(0f, 0f, 0f)).transform;
            }
          }
        }
      }
    }
  }
  #endregion

  #region Random Item
  /// <summary>
  /// Returns the first RandomItem with the matching Identifier, or null when none is present.
  /// </summary>
  public RandomItem RandomItemWithIdentifier(int identifier) {
    RandomItem[] objs = FindObjectsOfType<RandomItem>();
    foreach(RandomItem obj in objs) {
      if(obj.Identifier == identifier) {
        return obj;
      }
    }
    return null;
  }

  public void AddItem(int identifier, PhotonPlayer photonPlayerToUse, int characterID, string itemToAdd) {
    // The item name string is forwarded unchanged to the master and then to the inventory.
    photonView.RPC ("RPCAddItem", PhotonTargets.MasterClient, identifier, photonPlayerToUse.ID, characterID, itemToAdd);
  }

  void AddItemVisual(int identifier, int playerIdToUse, int characterID, string itemToAdd) {
    photonView.RPC ("RPCAddItemVisual", PhotonTargets.All, identifier, playerIdToUse, characterID, itemToAdd);
  }

  [PunRPC]
  private void RPCAddItem(int identifier, int playerIdToUse, int characterID, string itemToAdd) {
    // Master-only, so each item box grants its item once.
    if (!PhotonNetwork.isMasterClient) {
      return;
    }
    RandomItem obj = RandomItemWithIdentifier (identifier);
    if (obj == null) {
      // Not exist, cancel
      return;
    }
    // isAdding makes a second request for the same box a no-op.
    if (obj.isAdding) {
      // Already triggerd
      return;
    }

    obj.isAdding = true;
    AddItemVisual (identifier, playerIdToUse, characterID, itemToAdd);

    foreach(PhotonPlayer player in PhotonNetwork.playerList) {
      if(player.ID == playerIdToUse) {
        // Character ID 0 adds to the player's own character; otherwise every matching characterID
        // gets the item through AddAmmo.
        if(characterID == 0) {
          ((GameObject)player.TagObject).GetComponent<CharacterInventory>().AddAmmo(itemToAdd);
        } else {
          CharacterState[] playerCharacters = FindObjectsOfType<CharacterState>();
          foreach (CharacterState ch in playerCharacters) {
            if (ch.characterID == characterID) {
              ch.GetComponent<CharacterInventory>().AddAmmo(itemToAdd);
            }
          }
        }
      }
    }

    // Remove object from synchronization list and destroy it
    PhotonNetwork.Destroy(obj.gameObject);
    // Destroyed for all clients, then queued for respawn under the same identifier.
    spawnController.LetRandomItemBoxWaitForRespawn(identifier);
  }

  [PunRPC]
  private void RPCAddItemVisual(int identifier, int playerIdToUse, int characterID, string itemToAdd) {
  }

  public void DecentralizedAddItem(int identifier, PhotonPlayer photonPlayerToUse, int characterID, string itemToAdd) {
    // Local-only path: clients other than the collecting player return here.
    if (PhotonNetwork.player != photonPlayerToUse) {
      return;
    }

    RandomItem obj = RandomItemWithIdentifier (identifier);
    if (obj == null) {
      // Not exist, cancel
      return;
    }
    // isDecentralizedAdding is separate from isAdding, so the local and master guards do not block
    // each other.
    if (obj.isDecentralizedAdding) {
      // Already triggerd
      return;
    }

    obj.isDecentralizedAdding = true;
    DecentralizedAddItemVisual (identifier, photonPlayerToUse.ID, characterID, itemToAdd);

    foreach(PhotonPlayer player in PhotonNetwork.playerList) {
      if(player.ID == photonPlayerToUse.ID) {
        if(characterID == 0) {
          ((GameObject)player.TagObject).GetComponent<CharacterInventory>().DecentralizedAddAmmo(itemToAdd);
        } else {
          CharacterState[] playerCharacters = FindObjectsOfType<CharacterState>();
          foreach (CharacterState ch in playerCharacters) {
            if (ch.characterID == characterID) {
              ch.GetComponent<CharacterInventory>().DecentralizedAddAmmo(itemToAdd);
            }
          }
        }
      }
    }

    // Disable it
    // Currently not destroy instead of disable due to animation clips for effect objects
    // to prevent the animation events are not able to execute
    foreach (var rend in obj.GetComponentsInChildren<Renderer>()) {
      // Only renderers are switched off; the object stays in the scene and its flag prevents a
      // second local pickup.
      rend.enabled = false;
    }
  }

  /// <summary>
  /// Spawns the box's pooled WeaponAddEffectPrefab at each resolved target position with no
  /// rotation.
  /// </summary>
  private void DecentralizedAddItemVisual(int identifier, int playerIdToUse, int characterID, string itemToAdd) {
    RandomItem obj = RandomItemWithIdentifier (identifier);

    foreach(PhotonPlayer player in PhotonNetwork.playerList) {
      if(player.ID == playerIdToUse) {
        if(characterID == 0) {
          Transform newWeaponAddEffectObj = QuickPool.PoolsManager.Spawn (obj.WeaponAddEffectPrefab.gameObject, ((GameObject)player.TagObject).transform.position, Quaternion.Euler(0f, 0f, 0f)).transform;
        } else {
          CharacterState[] playerCharacters = FindObjectsOfType<CharacterState>();
          foreach (CharacterState ch in playerCharacters) {
            if (ch.characterID == characterID) {
              Transform newWeaponAddEffectObj = QuickPool.PoolsManager.Spawn (obj.WeaponAddEffectPrefab.gameObject, ch.transform.position, Quaternion.Euler(0f, 0f, 0f)).transform;
            }
          }
        }
      }
    }
  }
  #endregion

  #region Explosive
  /// <summary>
  /// Returns the first Explosive with the matching Identifier, or null.
  /// </summary>
  public Explosive ExplosiveWithIdentifier(int identifier) {
    Explosive[] objs = FindObjectsOfType<Explosive>();
    foreach(Explosive obj in objs) {
      if(obj.Identifier == identifier) {
        return obj;
      }
    }
    return null;
  }

  public void Detonate(PhotonPlayer attacker, int attackerCharacterID, int identifier) {
    // Unlike the other props, the PhotonPlayer object itself is sent so the master can credit the
    // attacker in ReceiveAttack.
    photonView.RPC ("RPCDetonate", PhotonTargets.MasterClient, attacker, attackerCharacterID, identifier);
  }

  void DetonateVisual(int identifier) {
    photonView.RPC ("RPCDetonateVisual", PhotonTargets.All, identifier);
  }

  [PunRPC]
  private void RPCDetonate(PhotonPlayer attacker, int attackerCharacterID, int identifier) {
    // Only the master resolves explosions, so damage and chain reactions are computed once.
    if (!PhotonNetwork.isMasterClient) {
      return;
    }
    Explosive obj = ExplosiveWithIdentifier (identifier);
    if (obj == null) {
      // Not exist, cancel
      return;
    }
    // isExploding stops chain loops: when two explosives are in each other's range, the second
    // one's blast calls Detonate on the first, and that request returns here.
    if (obj.isExploding) {
      // Already triggerd
      return;
    }

    obj.isExploding = true;
    // Every client receives the explosion visual before the master starts applying damage.
    DetonateVisual (identifier);

    // Every collider within obj.range of the explosive's centre is considered, including the
    // explosive's own collider, which is skipped below by comparing transforms.
    Collider[] colliders = Physics.OverlapSphere (obj.transform.position, obj.range);
    foreach (Collider collider in colliders) {
      if (collider.transform == obj.transform) {
        continue;
      }
      Explosive explosive = collider.GetComponent<Explosive> ();
      // Nearby explosives marked DetonatableByExplosion are detonated through a new request
      // carrying the same attacker, so the chain is credited to whoever set off the first one.
      if (explosive != null && explosive.DetonatableByExplosion) {
        Detonate (attacker, attackerCharacterID, explosive.Identifier);
      }
      CharacterHealth characterHealth = collider.GetComponent<CharacterHealth> ();
      if (characterHealth != null) {
        // Horizontal push is the unit vector away from the blast times knockbackHorizontalPower.
        // For a character offset by (3,0,4), the unit vector is (0.6,0,0.8) and the result with
        // the default 5 is (3,0,4).
        Vector3 knockbackDirection = Vector3.Normalize (collider.transform.position - obj.transform.position) * knockbackHorizontalPower;
        // The vertical part is replaced, not added: (3,0,4) becomes (3,7,4) with the default 7, so
        // every hit lifts by the same amount whatever the height difference.
        knockbackDirection = new Vector3 (knockbackDirection.x, knockbackVerticalPower, knockbackDirection.z);
        characterHealth.ReceiveAttack (attacker, attackerCharacterID, obj.damage, AttackMethod.EXPLOSION, knockbackDirection);
      }
    }
    
    // Remove object from synchronization list and destroy it
    PhotonNetwork.Destroy(obj.gameObject);
    // Respawn is queued after the blast has been applied and the object destroyed.
    spawnController.LetExplosiveBoxWaitForRespawn(identifier);
  }

  [PunRPC]
  private void RPCDetonateVisual(int identifier) {
    // Runs on every client and spawns the pooled explosion effect at the explosive's position with
    // identity rotation.
    Explosive obj = ExplosiveWithIdentifier(identifier);
    QuickPool.PoolsManager.Spawn(obj.ExplosionEffectPrefab.gameObject, obj.transform.position, Quaternion.identity);
  }
  #endregion
}

/*
 * Runs a character's life cycle as a networked state machine. The owner writes the state into its
 * player properties keyed by character ID, and copies react in OnStateChange when the property
 * changes or, for remote copies, at instantiation. On the owner, timed coroutines walk a death
 * through DYING, DEAD, RESPAWNING and RESPAWNED back to ALIVE, stopping at DEAD in the tutorial.
 * OnStateChange swaps foot and mech visuals, toggles ragdoll, collider and physics, and triggers
 * respawn. The local player's ping is published every three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

[RequireComponent(typeof(CharacterSkin))]
[RequireComponent(typeof(CharacterMovement))]
[RequireComponent(typeof(CharacterHealth))]
[RequireComponent(typeof(CharacterAnimation))]
[RequireComponent(typeof(CharacterInventory))]
[RequireComponent(typeof(CharacterAI))]
public class CharacterState : PunBehaviour 
{
	public CharacterStateType CurrentState 
	{
		get 
		{
			// NONE marks a state not yet loaded, so the first read pulls it from the owner's
			// properties.
			if (currentState == CharacterStateType.NONE) 
			{
				currentState = photonView.owner.GetState(characterID);
			}
			
			return currentState;
		}
	}
	
	public PhotonPlayer OwnerPhotonPlayer 
	{
		get 
		{
			return photonView.owner;
		}
	}
	
	public int characterID;
	
	[SerializeField]
	private Transform spawnEffectPrefab;
	
	[SerializeField]
	private Transform dyingEffectPrefab;
	
	[SerializeField]
	private Transform characterVisualTransform;
	
	[SerializeField]
	private Transform ikWeaponVisualTransform;
	
	[SerializeField]
	private Transform mechVisualTransform;
	
	[SerializeField]
	private Transform mechUpperBodyTransform;
	
	
	private CharacterStateType currentState = CharacterStateType.NONE;
	
	private float timer = 0f;
	
	private CharacterSkin characterSkin;

	private CharacterMovement characterMovement;
	
	private CharacterHealth characterHealth;
	
	private CharacterAnimation characterAnimation;
	
	private CharacterInventory characterInventory;
	
	private CharacterAI characterAI;
	
	private UIViewFloatingHUD uiViewFloatingHUD;
	
	private void Awake() 
	{
		characterSkin = GetComponent<CharacterSkin>();
		
		characterMovement = GetComponent<CharacterMovement>();
		
		characterHealth = GetComponent<CharacterHealth>();
		
		characterAnimation = GetComponent<CharacterAnimation>();
		
		characterInventory = GetComponent<CharacterInventory>();
		
		characterAI = GetComponent<CharacterAI>();
		
		uiViewFloatingHUD = FindObjectOfType<UIViewFloatingHUD>();
	}
	
	private void Update() 
	{
		timer += Time.deltaTime;
		
		if (timer >= 3f) 
		{ 
			// Only the local player's own character (ID 0) reports ping, so AI characters owned by
			// this client do not.
			if (photonView.owner == PhotonNetwork.player && characterID == 0)
			{
				PhotonNetwork.player.SetPingValue(characterID, PhotonNetwork.GetPing());
			}

			timer = 0f;
		}
	}
	
	public static CharacterState GetCharacterWithPlayerAndCharacterId(PhotonPlayer player, int characterId) 
	{
		CharacterState[] characterStates = FindObjectsOfType<CharacterState>();

		// Scans every CharacterState in the scene and returns the first match on both ID and
		// owner, or null if there is none.
		for (int i = 0; i < characterStates.Length; i++) 
		{
			if (characterStates[i].characterID == characterId && characterStates[i].OwnerPhotonPlayer == player) 
			{
				return characterStates[i];
			}
		}
		return null;
	}
	
	public void ChangeState(CharacterStateType newState) 
	{
		// A request for the current state is ignored, so duplicate calls never start a second
		// coroutine.
		if (newState == CurrentState)
		{
			return;
		}
		
		if (photonView.isMine)
		{
			// Only the property is written here; currentState and the visuals change in the
			// property-change callback. Non-owners do nothing.
			photonView.owner.SetState(characterID, newState);
			
			if (newState == CharacterStateType.ALIVE || newState == CharacterStateType.ON_MECH) { }
			else if (newState == CharacterStateType.DYING) 
			{
				// DYING waits 3 s before DEAD, DEAD waits 1.5 s before RESPAWNING, and then 0.5 s
				// each leads to RESPAWNED and ALIVE, so a death lasts 5.5 s.
				StartCoroutine(ChangeStateAfter(CharacterStateType.DEAD, 3f));
			} 
			else if (newState == CharacterStateType.DEAD) 
			{
				// In the tutorial the chain stops at DEAD, and the tutorial controller's KilledAI
				// is called instead of respawning.
				if (!ServerNetworkManager.Instance.inTutorial) 
				{
					StartCoroutine(ChangeStateAfter(CharacterStateType.RESPAWNING, 1.5f));
				} 
				else 
				{
					InformTutorial();
				}
			} 
			else if (newState == CharacterStateType.RESPAWNING) 
			{
				StartCoroutine(ChangeStateAfter(CharacterStateType.RESPAWNED, 0.5f));
			} 
			else if (newState == CharacterStateType.RESPAWNED) 
			{
				StartCoroutine(ChangeStateAfter(CharacterStateType.ALIVE, 0.5f));
			}
		}
	}
	
	private IEnumerator ChangeStateAfter(CharacterStateType newState, float time) 
	{
		yield return new WaitForSeconds(time);
		
		ChangeState(newState);
	}
	
	public override void OnPhotonInstantiate(PhotonMessageInfo info) 
	{
		characterID = (int)photonView.instantiationData[2];
		
		// The owner starts the character ALIVE, while remote copies apply whatever state is
		// already stored, so a copy created mid-game matches.
		if (photonView.isMine) 
		{
			ChangeState(CharacterStateType.ALIVE);
		} 
		else 
		{
			OnStateChange(CurrentState);
		}
	}
	
	public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) 
	{
		PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
		
		Hashtable propertiesThatChanged = playerAndUpdatedProps[1] as Hashtable;
		
		if (player == null || propertiesThatChanged == null) 
		{
			return;
		}
		
		if (photonView.owner == player) 
		{
			if (propertiesThatChanged.ContainsKey("state" + characterID.ToString())) 
			{
				// The field is set before reacting, so CurrentState does not reload it from the
				// property.
				currentState = photonView.owner.GetState(characterID);
				
				OnStateChange(CurrentState);
			}
		}
	}
	
	private void OnStateChange(CharacterStateType newState) 
	{
		if (newState == CharacterStateType.RESPAWNING) 
		{
			if (photonView.isMine) 
			{
				// Only the owner respawns the character, and never in the tutorial.
				if (!ServerNetworkManager.Instance.inTutorial) 
				{
					FindObjectOfType<SpawnController>().RespawnCharacter(transform);
				}
			}
		} 
		else if (newState == CharacterStateType.RESPAWNED) 
		{
			GameObject spawnEffect = QuickPool.PoolsManager.Spawn(spawnEffectPrefab.gameObject, this.transform.position + new Vector3(0f, 0.1f, 0f), Quaternion.Euler(-90f, 0f, 0f));
			
			spawnEffect.transform.SetParent(this.transform);
			
			// The rotation is reapplied after parenting; -90 degrees around X points the effect's
			// forward axis straight up.
			spawnEffect.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
		} 
		else if (newState == CharacterStateType.ALIVE) 
		{
			// Undoes what DYING and ON_MECH changed: the visual goes back under the root, the
			// collider and foot-size capsule return, and ragdoll turns off. Only the owner
			// re-enables physics and adds default ammo.
			characterHealth.TurnOnShield();
			
			characterMovement.UseCollider(true);
			
			characterAnimation.SetRagdollMode(false);
			
			ikWeaponVisualTransform.gameObject.SetActive(true);
			
			characterSkin.ShowRenderers();
			
			mechVisualTransform.gameObject.SetActive(false);
			
			characterVisualTransform.SetParent(this.transform);
			
			characterVisualTransform.localPosition = new Vector3( 0f, 0f, 0f);
			
			characterVisualTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
			
			characterMovement.SetMechMode(false);
			
			characterAnimation.SetMechMode(false);
			
			if (photonView.isMine) 
			{
				characterMovement.SetPhysicsApplied(true);

				characterInventory.DecentralizedAddAmmo("Default");
			}
		} 
		else if (newState == CharacterStateType.ON_MECH) 
		{
			characterHealth.TurnOnAdditionalHP();
			
			mechVisualTransform.gameObject.SetActive(true);
			
			// The character visual rides on the mech's upper body, and the collider and nav radius
			// grow to mech size.
			characterVisualTransform.SetParent(mechUpperBodyTransform);
			
			characterVisualTransform.localPosition = new Vector3( 0f, 0f, 0f);
			
			characterVisualTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
			
			characterMovement.SetMechMode(true);
			
			characterAnimation.SetMechMode(true);
		} 
		else if (newState == CharacterStateType.DYING) 
		{
			Transform dyingEffect = (QuickPool.PoolsManager.Spawn(dyingEffectPrefab.gameObject, this.transform.position + new Vector3(0f, 0.1f, 0f), Quaternion.Euler(-90f, 0f, 0f))).transform;
			
			dyingEffect.SetParent(this.transform);
			
			mechVisualTransform.gameObject.SetActive(false);
			
			characterVisualTransform.SetParent(this.transform);
			
			characterVisualTransform.localPosition = new Vector3(0f, 0f, 0f);
			
			characterVisualTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
			
			characterMovement.SetMechMode(false);
			
			characterAnimation.SetMechMode(false);
			
			// With the collider off, both movement methods return early. The owner also makes the
			// body kinematic with velocity cleared, vibrates only for the player's own character
			// when that option is on, and stops navigation for AI characters.
			characterMovement.UseCollider(false);
			
			characterAnimation.SetRagdollMode(true);
			
			ikWeaponVisualTransform.gameObject.SetActive(false);
			
			if (photonView.isMine) 
			{
				characterMovement.SetPhysicsApplied(false);
				
				if(characterID == 0)
				{
					if (OptionManager.Instance.IsVibrationOn )
					{
                        Handheld.Vibrate( );
                    }
				}

				if(characterID != 0){	
					characterAI.StopNav();
				}
			}
		} 
		else if (newState == CharacterStateType.DEAD) 
		{
			// Renderers come back only when ALIVE is applied.
			characterSkin.HideRenderers();
		}
	}

	private void InformTutorial() {
		// The tutorial flag is checked again, so a call outside the tutorial does nothing.
		if (ServerNetworkManager.Instance.inTutorial) {
			FindObjectOfType<TutorialBattleController>().KilledAI();
		}
	}
}

/*
 * Tracks a networked character's HP and its temporary additional HP, which are stored as Photon
 * player properties keyed by character ID. Attacks and falls below a dead-zone height are turned
 * into RPCs sent to the view's owner. Only the owner's handlers write the properties, and every
 * client refreshes its cached hp and additionalHp in OnPhotonPlayerPropertiesChanged. When HP
 * reaches zero, the owner counts the death, sends kill, assist and kill-feed RPCs, and moves the
 * character to DYING. Coroutines time the shield and drain the additional HP.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterHealth : Photon.PunBehaviour {

	private bool isShielded;
	[SerializeField] private Transform shieldVisual;
	private bool isAdditionalHPAdded;

	[SerializeField] private int bonusHeal;

	[SerializeField] private float deadZoneY = -10f;
	[SerializeField] private int maxHP = 100;
	[SerializeField] private int maxAdditionalHP = 1000;
	[SerializeField] private float shieldDuration = 1.0f;
	[SerializeField] private float additionalHpDuration = 15.0f;

	private int hp = -1;
	private int additionalHp = -1;

	private CharacterState characterState;
	private CharacterAnimation characterAnimation;
	private CharacterExpInBattle characterExpInBattle;
	private TimeController timeController;
	private TeamController teamController;
	private UIViewFloatingHUD uiViewFloatingHUD;
	private UIViewFeedHUD uiViewFeedHUD;

	/// <summary>
	/// Indexed by attacker character ID. Each slot holds the PhotonNetwork.time at which that local
	/// character last hit this one, and -1 means it never did. RPCAddAssistCount reads this array,
	/// so an attackerCharacterID must stay below its 16 slots.
	/// </summary>
	private double[] attackedTimesByLocalPlayers = new double[]{-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1};

	/// <summary>
	/// Adds the enhanceHp fraction on top of the base value and truncates toward zero, e.g. maxHP
	/// 100 with enhanceHp 0.25 gives 100 + 25 = 125.
	/// </summary>
	public int MaxHP {
		get {
			if (characterExpInBattle != null) {
				return maxHP + (int) (maxHP * characterExpInBattle.enhanceHp);
			}
			return maxHP;
		}
	}
	public int MaxAdditionalHP {
		get { return maxAdditionalHP; }
	}
	/// <summary>
	/// -1 means the value has not been read yet, so the first access loads it from the owner's
	/// properties. Later changes arrive through OnPhotonPlayerPropertiesChanged.
	/// </summary>
	public int Hp {
		get {
			if (hp == -1) {
				hp = photonView.owner.GetHP(characterState.characterID);
			}
			return hp;
		}
	}
	/// <summary>
	/// Fraction of full health, e.g. Hp 50 with MaxHP 125 gives 0.4. It is 0 while disconnected.
	/// </summary>
	public float LeftHP {
		get {
			if (PhotonNetwork.connected) {
				return ((float) Hp / (float) MaxHP);
			}
			return 0;
		}
	}
	public int AdditionalHp {
		get {
			if (additionalHp == -1){
				additionalHp = photonView.owner.GetAdditionalHP(characterState.characterID);
			}
			return additionalHp;
		}
	}
	/// <summary>
	/// Divides by the raw maxAdditionalHP field, which has no enhancement. TurnOffAdditionalHP
	/// loops on this value, so it also ends that loop when it reaches 0 or the connection drops.
	/// </summary>
	public float LeftAdditionalHP {
		get {
			if (PhotonNetwork.connected) {
				return ((float) AdditionalHp / (float) maxAdditionalHP);
			}
			return 0;
		}
	}

	/// <summary>
	/// Server config overwrites the inspector values for dead-zone height, base HP and both
	/// durations. maxAdditionalHP and bonusHeal keep their serialized values.
	/// </summary>
	void Awake () {
		characterState = GetComponent<CharacterState>();
		characterAnimation = GetComponent<CharacterAnimation>();
		characterExpInBattle = GetComponent<CharacterExpInBattle>();
		timeController = FindObjectOfType<TimeController>();
		teamController = FindObjectOfType<TeamController>();
		uiViewFloatingHUD = FindObjectOfType<UIViewFloatingHUD>();
		uiViewFeedHUD = FindObjectOfType<UIViewFeedHUD>();
		deadZoneY = ServerNetworkManager.Instance.gameConstantConfig.dead_zone_y;
		maxHP = ServerNetworkManager.Instance.gameConstantConfig.max_hp;
		shieldDuration = ServerNetworkManager.Instance.gameConstantConfig.shield_duration;
		additionalHpDuration = ServerNetworkManager.Instance.gameConstantConfig.additional_hp_duration;
	}

	/// <summary>
	/// Start runs after Awake, so a scene object named DeadZoneOverride takes precedence over the
	/// configured dead-zone height.
	/// </summary>
	void Start () {
		GameObject deadZoneOverride = GameObject.Find("DeadZoneOverride");
		if (deadZoneOverride != null) {
			deadZoneY = deadZoneOverride.transform.position.y;
		}
	}

	void Update () {
		if (!PhotonNetwork.connected) {
			return;
		}

		CheckDeadZone();
	}

	/// <summary>
	/// Unregisters the health bars added in OnPhotonInstantiate so the HUD does not keep a
	/// reference to a destroyed character.
	/// </summary>
	void OnDestroy() {
		if (uiViewFloatingHUD != null) {
			uiViewFloatingHUD.RemoveHUDHealth(this);
			uiViewFloatingHUD.RemoveHUDAdditionalHealth(this);
		}
	}

	public override void OnPhotonInstantiate(PhotonMessageInfo info) {
		if (uiViewFloatingHUD != null) {
			uiViewFloatingHUD.AddHUDHealth(this);
			uiViewFloatingHUD.AddHUDAdditionalHealth(this);
		}
	}

	/// <summary>
	/// Reacts only to the owner's "hp"/"hp_additional" keys for this character ID. Comparing with
	/// the previous cache plays Hit only on a drop, e.g. 80 to 60. If hp was still -1 (never read),
	/// no hit plays.
	/// </summary>
	public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) {
		PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
		ExitGames.Client.Photon.Hashtable props = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;
		if (player == null || props == null) {
			return;
		}

		if (photonView.owner == player) {
			if (props.ContainsKey("hp" + characterState.characterID.ToString())) {
				int prevHp = hp;
				hp = photonView.owner.GetHP(characterState.characterID);
				if (hp < prevHp) {
					characterAnimation.SetTrigger("Hit");
				}
			}
			if (props.ContainsKey("hp_additional" + characterState.characterID.ToString())) {
				additionalHp = photonView.owner.GetAdditionalHP(characterState.characterID);
			}
		}
	}

	/// <summary>
	/// The owner refills HP to full and clears additional HP. In the tutorial the base drops to 60
	/// before MaxHP is computed, so enhanceHp still scales it.
	/// </summary>
	public void Reset () {
		if (!photonView.isMine) {
			return;
		}

		if (ServerNetworkManager.Instance.inTutorial) {
			maxHP = 60;
		}

		photonView.owner.SetHP(characterState.characterID, MaxHP);
		photonView.owner.SetAdditionalHP(characterState.characterID, 0);
	}

	/// <summary>
	/// The base is rebuilt from config on every client before the ownership check, so MaxHP agrees
	/// everywhere and repeated calls do not stack. The owner then adds the bonus to current HP,
	/// capped at the new MaxHP. For example, config 100, bonus 20 and current 90 give 110.
	/// </summary>
	public void ApplyBonusHP (int bonusAmount) {
		maxHP = ServerNetworkManager.Instance.gameConstantConfig.max_hp + bonusAmount;
		if (!photonView.isMine) {
			return;
		}
		photonView.owner.SetHP(characterState.characterID, Mathf.Min (photonView.owner.GetHP(characterState.characterID) + bonusAmount, MaxHP));
	}
	/// <summary>
	/// Stored as a percentage that ReceiveHeal and DecentralizedAddHP add to every heal.
	/// </summary>
	public void ApplyBonusHeal (int bonusAmount) {
		bonusHeal = bonusAmount;
	}

	/// <summary>
	/// A longer duration lowers the per-second drain rate in TurnOffAdditionalHP, because the rate
	/// is maxAdditionalHP divided by this value.
	/// </summary>
	public void ApplyBonuAdditionalHPTime(int bonusAmount) {
		additionalHpDuration += bonusAmount;
	}

	/// <summary>
	/// The amount is only capped at MaxHP and has no lower bound. Only the owner writes it.
	/// </summary>
	public void ApplySpecificHP (int amount) {
		if (amount > MaxHP) {
			amount = MaxHP;
		}
		if (!photonView.isMine) {
			return;
		}
		photonView.owner.SetHP(characterState.characterID, amount);
	}

	/// <summary>
	/// Ignored while already shielded, so repeated calls do not extend the duration. The flag is
	/// local and only RPCReduceHP checks it, so it matters on the owner's instance.
	/// </summary>
	public void TurnOnShield() {
		if (isShielded) {
			return;
		}

		isShielded = true;
		shieldVisual.gameObject.SetActive(true);

		StartCoroutine(TurnOffShieldAfter(shieldDuration));
	}

	IEnumerator TurnOffShieldAfter(float after) {
		yield return new WaitForSeconds(after);
		
		isShielded = false;
		shieldVisual.gameObject.SetActive(false);
	}

	/// <summary>
	/// Fills additional HP to its maximum. In the tutorial no drain is started, so
	/// isAdditionalHPAdded stays true and further calls return early.
	/// </summary>
	public void TurnOnAdditionalHP() {
		if (isAdditionalHPAdded) {
			return;
		}
		
		isAdditionalHPAdded = true;
		photonView.owner.SetAdditionalHP(characterState.characterID, maxAdditionalHP);
		if (!ServerNetworkManager.Instance.inTutorial) {
			StartCoroutine(TurnOffAdditionalHP());
		}
	}

	/// <summary>
	/// Once per second this subtracts maxAdditionalHP / additionalHpDuration and truncates, e.g.
	/// 1000 / 15 ≈ 66.67, so 1000 becomes 933. It empties after about 15 ticks. The loop reads the
	/// cached value, which only updates when the property change arrives. Once the value is empty,
	/// a character on a mech returns to ALIVE.
	/// </summary>
	IEnumerator TurnOffAdditionalHP() {
		while (LeftAdditionalHP > 0) {
			yield return new WaitForSeconds(1f);

			float maxReduceHpAmountPerSeconds = maxAdditionalHP / additionalHpDuration;
			float toReduce = maxReduceHpAmountPerSeconds * 1f;
			photonView.owner.SetAdditionalHP(characterState.characterID, (int) Mathf.Max (photonView.owner.GetAdditionalHP(characterState.characterID) - toReduce, 0));
		}

		isAdditionalHPAdded = false;

		if (characterState.CurrentState == CharacterStateType.ON_MECH) {
			characterState.ChangeState(CharacterStateType.ALIVE);
		}
	}
	
	/// <summary>
	/// Only the owner checks, and only while the character is ALIVE or ON_MECH. It fires every
	/// frame below the height, and the handler's HP and state guards absorb the repeats until DYING
	/// is set.
	/// </summary>
	void CheckDeadZone() {
		if (!photonView.isMine) {
			return;
		}

		if (characterState.CurrentState != CharacterStateType.ALIVE && characterState.CurrentState != CharacterStateType.ON_MECH) {
			return;
		}

		if (transform.position.y <= deadZoneY) {
			ReceiveAttackByDeadzone();
		}
	}

	/// <summary>
	/// Heal value is base plus bonusHeal percent plus enhanceTreatment fraction. For example, 40
	/// with bonusHeal 25 and enhanceTreatment 0.1 gives 40 + 10 + 4 = 54.
	/// </summary>
	public void ReceiveHeal(int healAmount) {
		int healValue = healAmount + ((healAmount * bonusHeal) / 100) + (int) (healAmount * characterExpInBattle.enhanceTreatment);
		photonView.RPC("RPCAddHP", photonView.owner, healValue);
	}


	/// <summary>
	/// Self-hits are ignored unless they are explosions. A local attacker's hit time is recorded
	/// for assists. In the tutorial only character 0's damage is sent, but knockback is sent
	/// regardless. Damage grows by the attacker's enhanceAttack, e.g. 30 at 0.5 becomes 45.
	/// isFighting is sampled on the sender and travels with the RPC.
	/// </summary>
	public void ReceiveAttack (PhotonPlayer attackerPlayer, int attackerCharacterID, int damage, AttackMethod attackMethod, Vector3 knockbackVector) {
		
		if (photonView.owner == attackerPlayer && characterState.characterID == attackerCharacterID && attackMethod != AttackMethod.EXPLOSION) {
			return;
		}

		bool isFighting = (timeController.timerMode == TimeController.TimerModeType.FIGHTING);
		if (PhotonNetwork.player == attackerPlayer) {
			attackedTimesByLocalPlayers[attackerCharacterID] = PhotonNetwork.time;
		}

		if (!ServerNetworkManager.Instance.inTutorial || attackerCharacterID == 0) {
			FloatingHUDItemExpInBattle expInBattle = uiViewFloatingHUD.GetHUDExpInBattle(attackerPlayer, attackerCharacterID);
			if (expInBattle != null) {
				damage = damage + (int) (damage * expInBattle.Target.enhanceAttack);
			}

			photonView.RPC("RPCReduceHP", photonView.owner, attackerPlayer, attackerCharacterID, damage, attackMethod, isFighting);
		}
		if (knockbackVector != Vector3.zero) {
			photonView.RPC("RPCGetKnockback", photonView.owner, knockbackVector);
		}
	}

	/// <summary>
	/// Captures the fight phase locally and lets the owner apply the fall.
	/// </summary>
	public void ReceiveAttackByDeadzone() {
		bool isFighting = (timeController.timerMode == TimeController.TimerModeType.FIGHTING);
		photonView.RPC("RPCReduceHPByDeadZone", photonView.owner, isFighting);
	}

	/// <summary>
	/// Runs on the attacker's client. Self-kills and kills of teammates in a real team (not NONE)
	/// earn nothing. Otherwise the killer and its team each gain 100.
	/// </summary>
	[PunRPC]
	void RPCAddKillCount(PhotonPlayer killerPlayer, int killerCharacterID) {
		CharacterState killer = CharacterState.GetCharacterWithPlayerAndCharacterId(killerPlayer, killerCharacterID);
		CharacterState victim = CharacterState.GetCharacterWithPlayerAndCharacterId(photonView.owner, characterState.characterID);
		if (killer != null && killer != victim) {
			if (victim.GetComponent<CharacterTeam>().Team != CharacterTeamType.NONE && victim.GetComponent<CharacterTeam>().Team == killer.GetComponent<CharacterTeam>().Team) {
				return;
			}

			CharacterScore killerScore = killer.GetComponent<CharacterScore>();
			killerScore.KillCount++;
			killerScore.Score = killerScore.Score + 100;
			teamController.IncrementScoreForMyTeam((int) killer.GetComponent<CharacterTeam>().Team, 100);
		}
	}

	/// <summary>
	/// Runs on every client, and each one credits only its own characters. A local character earns
	/// an assist if it hit the victim less than 5 s ago (e.g. hit at 100.0, death at 103.5), is
	/// neither killer nor victim, and is not a teammate. The reward is 25 to the character and its
	/// team.
	/// </summary>
	[PunRPC]
	void RPCAddAssistCount(PhotonPlayer killerPlayer, int killerCharacterID) {
		CharacterState killer = CharacterState.GetCharacterWithPlayerAndCharacterId(killerPlayer, killerCharacterID);
		CharacterState victim = CharacterState.GetCharacterWithPlayerAndCharacterId(photonView.owner, characterState.characterID);
		for (int i = 0; i < RealtimeNetworkManager.NumberOfPlayers; i++) {
			CharacterState statePossibleAssistant = CharacterState.GetCharacterWithPlayerAndCharacterId(PhotonNetwork.player, i);
			if (statePossibleAssistant != null && attackedTimesByLocalPlayers[i] != -1 && PhotonNetwork.time - attackedTimesByLocalPlayers[i] < 5 && killer != statePossibleAssistant && victim != statePossibleAssistant) {
				if (victim.GetComponent<CharacterTeam>().Team != CharacterTeamType.NONE && victim.GetComponent<CharacterTeam>().Team == statePossibleAssistant.GetComponent<CharacterTeam>().Team) {
					continue;
				}
				
				CharacterScore assistantScore = statePossibleAssistant.GetComponent<CharacterScore>();
				assistantScore.AssistCount++;
				assistantScore.Score = assistantScore.Score + 25;
				teamController.IncrementScoreForMyTeam((int) statePossibleAssistant.GetComponent<CharacterTeam>().Team, 25);
			}
		}
	}

	/// <summary>
	/// "Me" is the local character 0, and team matches require a team other than NONE. The
	/// announcement goes to a local victim first, so on a self-kill the victim branch wins.
	/// </summary>
	[PunRPC]
	void RPCUpdateKillFeed(PhotonPlayer killer, int killerCharacterID, PhotonPlayer victim, int victimCharacterID, AttackMethod attackMethod) {
		if (killer == null || victim == null) {
			return;
		}

		CharacterState killerState = CharacterState.GetCharacterWithPlayerAndCharacterId(killer, killerCharacterID);
		CharacterTeamType killerTeam = killerState.GetComponent<CharacterTeam>().Team;

		CharacterState victimState = CharacterState.GetCharacterWithPlayerAndCharacterId(victim, victimCharacterID);
		CharacterTeamType victimTeam = victimState.GetComponent<CharacterTeam>().Team;

		CharacterState myState = CharacterState.GetCharacterWithPlayerAndCharacterId(PhotonNetwork.player, 0);
		CharacterTeamType myTeam = myState.GetComponent<CharacterTeam>().Team;

		string killerName = killerState.GetComponent<CharacterName>().NickName;
		string victimName = victimState.GetComponent<CharacterName>().NickName;
		uiViewFeedHUD.AddKillFeed(killerName, victimName, attackMethod, (myState == killerState), (myTeam != CharacterTeamType.NONE && myTeam == killerTeam), (myState == victimState), (myTeam != CharacterTeamType.NONE && myTeam == victimTeam));

		if (victim == PhotonNetwork.player && victimCharacterID == 0) {
			uiViewFeedHUD.AddAnnounce(killerName, true);
		} else if (killer == PhotonNetwork.player && killerCharacterID == 0) {
			uiViewFeedHUD.AddAnnounce(victimName, false);
		}
	}

	/// <summary>
	/// Knockback applies only to a living, ALIVE character on the owner. It is not applied while on
	/// a mech.
	/// </summary>
	[PunRPC]
	void RPCGetKnockback(Vector3 knockbackVector) {
		if (!photonView.isMine) {
			return;
		}

		if (photonView.owner.GetHP(characterState.characterID) <= 0 || characterState.CurrentState != CharacterStateType.ALIVE) {
			return;
		}

		CharacterMovement characterMovement = GetComponent<CharacterMovement>();
		if (characterMovement != null) {
			characterMovement.TryGetForce(transform.position, knockbackVector);
		}
	}

	[PunRPC]
	void RPCAddHP(int healAmount) {}
	/// <summary>
	/// Uses the same heal formula as ReceiveHeal but applies it directly on the owner while ALIVE,
	/// capped at MaxHP. For example, current 100 plus 54 with MaxHP 120 gives 120.
	/// </summary>
	public void DecentralizedAddHP(int healAmount) {
		int healValue = healAmount + ((healAmount * bonusHeal) / 100) + (int) (healAmount * characterExpInBattle.enhanceTreatment);
		if (!photonView.isMine) {
			return;
		}

		if (characterState.CurrentState != CharacterStateType.ALIVE) {
			return;
		}
		
		photonView.owner.SetHP(characterState.characterID, Mathf.Min(MaxHP, photonView.owner.GetHP(characterState.characterID) + healValue));
	}

	/// <summary>
	/// Owner only. Ignored if the character is already dead, not ALIVE (so mech riders are
	/// skipped), or shielded. Damage comes straight off HP, clamped at 0, and additional HP is
	/// untouched. On death, DieCount counts only during the fight phase. With no attacker, the
	/// victim is passed as its own killer, so only the victim is excluded from assists. DYING is
	/// set last, after the RPCs are queued.
	/// </summary>
	[PunRPC]
	void RPCReduceHP (PhotonPlayer attackerPlayer, int attackerCharacterID, int damage, AttackMethod attackMethod, bool isFighting) {
		if (!photonView.isMine) {
			return;
		}

		if (photonView.owner.GetHP(characterState.characterID) <= 0 || characterState.CurrentState != CharacterStateType.ALIVE) {
			return;
		}

		if (isShielded) {
			return;
		}

		photonView.owner.SetHP(characterState.characterID, Mathf.Max (photonView.owner.GetHP(characterState.characterID) - damage, 0));

		if (photonView.owner.GetHP(characterState.characterID) <= 0) {
			if (isFighting) {
				CharacterState victim = CharacterState.GetCharacterWithPlayerAndCharacterId(photonView.owner, characterState.characterID);
				victim.GetComponent<CharacterScore>().DieCount++;
			}

			if (attackerPlayer != null) {
				if (isFighting) {
					photonView.RPC("RPCAddKillCount", attackerPlayer, attackerPlayer, attackerCharacterID);
					photonView.RPC("RPCAddAssistCount", PhotonTargets.All, attackerPlayer, attackerCharacterID);
				}
				photonView.RPC("RPCUpdateKillFeed", PhotonTargets.All, attackerPlayer, attackerCharacterID, photonView.owner, characterState.characterID, attackMethod);
			} else {
				if (isFighting) {
					photonView.RPC("RPCAddAssistCount", PhotonTargets.All, photonView.owner, characterState.characterID);
				}
				photonView.RPC("RPCUpdateKillFeed", PhotonTargets.All, photonView.owner, characterState.characterID, photonView.owner, characterState.characterID, attackMethod);
			}
			characterState.ChangeState(CharacterStateType.DYING);
		}
	}

	/// <summary>
	/// Unlike RPCReduceHP, this also accepts ON_MECH and clears both HP pools. The victim is
	/// reported as its own killer with FALL, so nobody gets a kill and assists still apply.
	/// </summary>
	[PunRPC]
	void RPCReduceHPByDeadZone (bool isFighting) {
		if (!photonView.isMine) {
			return;
		}
		
		if (photonView.owner.GetHP(characterState.characterID) <= 0 || (characterState.CurrentState != CharacterStateType.ALIVE && characterState.CurrentState != CharacterStateType.ON_MECH)) {
			return;
		}

		photonView.owner.SetHP(characterState.characterID, 0);
		photonView.owner.SetAdditionalHP(characterState.characterID, 0);

		if (isFighting) {
			CharacterState victim = CharacterState.GetCharacterWithPlayerAndCharacterId(photonView.owner, characterState.characterID);
			victim.GetComponent<CharacterScore>().DieCount++;
		}

		photonView.RPC("RPCUpdateKillFeed", PhotonTargets.All, photonView.owner, characterState.characterID, photonView.owner, characterState.characterID, AttackMethod.FALL);
		
		if (isFighting) {
			photonView.RPC("RPCAddAssistCount", PhotonTargets.All, photonView.owner, characterState.characterID);
		}

		characterState.ChangeState(CharacterStateType.DYING);
	}

}

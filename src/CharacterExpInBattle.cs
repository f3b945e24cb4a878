/*
 * Tracks a character's in-battle experience in team arena matches and turns it into a level, a
 * progress fraction and a series of skill picks. The total lives in a per-character property on
 * the owning Photon player, and the owner adds timed exp to it from Update through
 * DecentralizedAddExpInBattle. When OnPhotonPlayerPropertiesChanged sees that property change, it
 * reloads the cached value, and ComputeLevelAndProcess walks the level table, calling
 * ExpInBattleLevelUp for each level passed. A level-up draws three weighted skill choices from the
 * matching random box. The local player is shown those choices, while a bot owned by this client
 * picks one at once; SelectedSkill then fills the slot and rebuilds passive bonuses. For the local
 * player's characterID 0, gained-exp notices are queued and shown through a pool of ten effect
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using SmartLocalization;

public class CharacterExpInBattle : Photon.PunBehaviour
{
    /// <summary>
    /// Percentage added on top of the amount passed to ReceiveExpInBattle. It is set through
    /// ApplyBonusExpInBattle.
    /// </summary>
    [SerializeField]
    private int bonusExp;
    [SerializeField]
    private GameObject expEffect;
    /// <summary>
    /// Pool of notice effects. It is created only for the local player's characterID 0 in
    /// OnPhotonInstantiate and stays null for every other character.
    /// </summary>
    private Queue<GameObject> expEffectQueue;
    /// <summary>
    /// Pending (type, amount) notices. This is also null except for the local player's characterID
    /// 0, which is why Update checks it for null before use.
    /// </summary>
    private Queue<KeyValuePair<ReceiveExpType, int>> receiveExpQueue;
    public enum ReceiveExpType
    {
        NONE = 0,       // 其他   
        FROM_AUTO = 1,  // 自動
        FROM_KILL = 2,  // 擊殺
        FROM_EXP_BOX = 3    // 吃經驗箱
    }

    private CharacterState characterState;
    private CharacterAnimation characterAnimation;
    private CharacterHealth characterHealth;
    private CharacterMovement characterMovement;
    private TimeController timeController;
    private TeamController teamController;
    private UIViewFloatingHUD uiViewFloatingHUD;
    private UIViewFeedHUD uiViewFeedHUD;
    private UIViewSkillsHUD uiViewSkillsHUD;

    private float timer;
    /// <summary>
    /// -1 means the value has not been read yet. The Exp getter loads it lazily, and
    /// OnPhotonPlayerPropertiesChanged refreshes it.
    /// </summary>
    private int exp = -1;
    private bool isCultivateMatch;
    /// <summary>
    /// Level is 1-based. Process is the fraction, from 0 to 1, of the current row's levelup_exp
    /// already earned.
    /// </summary>
    public int level;
    /// <summary>
    /// Last level whose level-ups have been handled. ComputeLevelAndProcess only fires level-ups
    /// for levels between this value and the new level.
    /// </summary>
    private int prevLevel;
    public float process;

    /// <summary>
    /// One skill slot, which unlocks at the given level, holds the skill picked there, and is
    /// marked isDone once filled.
    /// </summary>
    public class equippedSkillInfo
    {
        public int level;
        public SkillModel skill;
        public bool isDone;
    }

    public enum PassiveSkillType
    {
        ENHANCE_TREATMENT = 21, //治療時間縮短為【】B%
        ENHANCE_ATTACK = 22,    //攻擊力提升【】C%
        ENHANCE_HP = 23,        //血量提升【】D%
        ENHANCE_SPEED = 24, //移動速度提升【】E%
        ENHANCE_WEAPON_POWER = 25,  //【】膛線區域 基本攻擊【】F%
        ENHANCE_WEAPON_WEIGHT = 26, //【】膛線區域 特殊攻擊【】I%
        ENHANCE_AMMO = 27   //【】膛線區域 裝彈數【】J
    }
    /// <summary>
    /// Holds one slot per SkillRandomBoxBundleList entry, in that list's order. FindCurrentNode
    /// relies on this order because slots are filled strictly front to back.
    /// </summary>
    public LinkedList<equippedSkillInfo> equippedSkills;
    /// <summary>
    /// Highest level passed in the current level-up handling. FindCurrentNode treats slots that
    /// unlock above it as not yet reachable.
    /// </summary>
    private int maxLevel;
    /// <summary>
    /// The three skill IDs last offered. SelectedSkill indexes into this list with 0 to 2.
    /// </summary>
    private List<string> randomResult;
    /// <summary>
    /// The slot currently being offered or filled.
    /// </summary>
    private equippedSkillInfo currentInfo;

    public float enhanceTreatment { get; set; }
    public float enhanceAttack { get; set; }
    public float enhanceHp { get; set; }
    public float enhanceSpeed { get; set; }
    /// <summary>
    /// These three maps are keyed by a weapon type name from the weaponType array, and
    /// ComputePassiveSkill rebuilds them.
    /// </summary>
    public Dictionary<string, float> enhanceWeaponPower;
    public Dictionary<string, int> enhanceWeaponWeight;
    public Dictionary<string, int> enhanceAmmo;
    /// <summary>
    /// The index is the weapon ID parsed from a skill value, so ID 1 maps to "PDW_Shotgun".
    /// </summary>
    string[] weaponType = { "Default", "PDW_Shotgun", "PDW_Machinegun", "Rocket_Normal", "Rocket_Guided", "Melee_Bat", "Melee_Lightsabre", "Mine_Normal", "Mech_Normal" };

    //經驗值
    public int Exp
    {
        get
        {
            // Only the first read goes to the player property. After that, the cached value is
            // kept current by OnPhotonPlayerPropertiesChanged.
            if(exp == -1){
                exp = photonView.owner.GetExpInBattle(characterState.characterID);
            }
            return exp;
        }
    }

    private void Awake()
    {
        characterState = GetComponent<CharacterState>();
        characterAnimation = GetComponent<CharacterAnimation>();
        characterHealth = GetComponent<CharacterHealth>();
        characterMovement = GetComponent<CharacterMovement>();
        timeController = FindObjectOfType<TimeController>();
        teamController = FindObjectOfType<TeamController>();
        
        uiViewFloatingHUD = FindObjectOfType<UIViewFloatingHUD>();
        uiViewFeedHUD = FindObjectOfType<UIViewFeedHUD>();
        uiViewSkillsHUD = FindObjectOfType<UIViewSkillsHUD>();

        // Builds one empty slot per random box entry, copying the level at which that slot
        // unlocks.
        equippedSkills = new LinkedList<equippedSkillInfo>();
        for (int i = 0; i < ServerNetworkManager.Instance.SkillRandomBoxBundleList.Count; i++)
        {
            equippedSkillInfo newInfo = new equippedSkillInfo();
            newInfo.level = ServerNetworkManager.Instance.SkillRandomBoxBundleList[i].level;
            newInfo.skill = null;
            newInfo.isDone = false;
            equippedSkills.AddLast(newInfo);
        }
        enhanceTreatment = 0;
        enhanceAttack = 0;
        enhanceHp = 0;
        enhanceSpeed = 0;
        enhanceWeaponPower = new Dictionary<string, float>();
        enhanceWeaponWeight = new Dictionary<string, int>();
        enhanceAmmo = new Dictionary<string, int>();

        timer = 0f;
        level = 1;
        prevLevel = 1;
        process = 0f;

        // Outside TEAM_ARENA this stays false, and every Unity and Photon callback below returns
        // early.
        isCultivateMatch = RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA;
    }

    private void Update()
    {
        // Exp and notices only advance while the match timer is in FIGHTING mode.
        if (!isCultivateMatch || timeController.timerMode != TimeController.TimerModeType.FIGHTING)
        {
            return;
        }

        // At most one notice starts per frame, so a burst of gains is shown in sequence.
        if (receiveExpQueue != null && receiveExpQueue.Count > 0)
        {
            PopReceiveExpHUD();
        }

        // 自動獲得經驗
        timer += Time.deltaTime;
        // The timer runs on every client, but DecentralizedAddExpInBattle only writes for the
        // owner. Resetting to 0 drops any overshoot past the interval.
        if (timer >= ServerNetworkManager.Instance.gameConstantConfig.add_exp_per_x_seconds)
        {
            // 自動獲得經驗
            DecentralizedAddExpInBattle(ReceiveExpType.FROM_AUTO, ServerNetworkManager.Instance.gameConstantConfig.add_x_exp_every_time);
            // The notice shows only when the tick was granted: no exp is added while not ALIVE.
            if (characterState.CurrentState == CharacterStateType.ALIVE)
            {
                PopupExpHUD(ReceiveExpType.FROM_AUTO, ServerNetworkManager.Instance.gameConstantConfig.add_x_exp_every_time);
            }
            timer = 0f;
        }
    }

    private void OnDestroy()
    {
        if (!isCultivateMatch)
        {
            return;
        }

        // Undoes the AddHUDExpInBattle registration made in OnPhotonInstantiate.
        if (uiViewFloatingHUD != null)
        {
            uiViewFloatingHUD.RemoveHUDExpInBattle(this);
        }
    }

    private void PopReceiveExpHUD()
    {
        // Needs a free pooled effect. While all ten are still tweening, the notice waits in
        // receiveExpQueue for a later frame.
        if (photonView.owner == PhotonNetwork.player && characterState.characterID == 0 && expEffectQueue.Count > 0)
        {
            var expHUD = expEffectQueue.Dequeue();
            if (expHUD != null)
            {
                // If the character's HP bar is not found, the effect goes back to the pool and the
                // notice stays queued, because receiveExpQueue is only dequeued on the success
                // path.
                FloatingHUDItemHP hudHP = uiViewFloatingHUD.GetHUDHealth(photonView.owner, characterState.characterID);
                if(hudHP != null)
                {
                    Vector3 showPos = new Vector3(hudHP.transform.position.x, hudHP.transform.position.y, 0);
                    // The effect starts 65 units above the HP bar and then moves another 150 up,
                    // ending 215 above, over 1.2 seconds while its text fades out. When the move
                    // completes, the effect returns to the pool.
                    showPos.y += 65f;
                    expHUD.transform.position = showPos;
                    showPos.y += 150f;
                    expHUD.SetActive(true);

                    var receiveExp = receiveExpQueue.Dequeue();
                    var effectText = expHUD.GetComponentInChildren<Text>();
                    // The amount fills the format placeholder of the localized text chosen for
                    // this exp type.
                    effectText.text = string.Format(LanguageManager.Instance.GetTextValue(GetLocalizationKeyForHUD(receiveExp.Key)), receiveExp.Value);
                    effectText.DOFade(0f, 1.2f).SetEase(Ease.InOutQuint);
                    expHUD.transform.DOMove(showPos, 1.2f).SetEase(Ease.OutSine).OnComplete( () => ExpEffectEnqueue(expHUD));
                }
                else
                {
                    ExpEffectEnqueue(expHUD);
                }
            }
        }
    }

    private void ExpEffectEnqueue(GameObject _effect)
    {
        // Restores opaque black text, undoing the alpha fade, then hides the object. This keeps
        // each reused effect starting out visible.
        var effectText = _effect.GetComponentInChildren<Text>();
        effectText.color = Color.black;
        _effect.SetActive(false);
        expEffectQueue.Enqueue(_effect);
    }

    /// <summary>
    /// Maps the three gain types to localization keys. NONE and any other value return
    /// string.Empty.
    /// </summary>
    private string GetLocalizationKeyForHUD(ReceiveExpType _type)
    {
        // 自動
        if (_type == ReceiveExpType.FROM_AUTO)
        {
            return "UI.Message.Arena_exp_from_time";
        }

        // 吃水果
        if (_type == ReceiveExpType.FROM_EXP_BOX)
        {
            return "UI.Message.Arena_exp_from_watermelon";
        }

        // 擊殺
        if (_type == ReceiveExpType.FROM_KILL)
        {
            return "UI.Message.Arena_exp_from_kill";
        }

        return string.Empty;
    }

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if(!isCultivateMatch)
        {
            return;
        }

        // Every instance registers with the floating HUD, not only the local player's characters.
        if (uiViewFloatingHUD != null)
        {
            uiViewFloatingHUD.AddHUDExpInBattle(this);
        }

        // Only the local player's characterID 0 gets the queues and ten effects. Each effect is
        // parented to the floating HUD and put into the pool hidden.
        if(isCultivateMatch && photonView.owner == PhotonNetwork.player && characterState.characterID == 0)
        {
            receiveExpQueue = new Queue<KeyValuePair<ReceiveExpType, int>>();
            expEffectQueue = new Queue<GameObject>();
            for (int i = 0; i < 10; ++i)
            {
                GameObject _tempEffect = (GameObject)Instantiate(expEffect);
                _tempEffect.transform.SetParent(uiViewFloatingHUD.transform);
                _tempEffect.transform.position = Vector3.zero;
                _tempEffect.transform.localScale = Vector3.one;
                ExpEffectEnqueue(_tempEffect);
            }
        }
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        if (!isCultivateMatch)
        {
            return;
        }

        // Photon passes the player first and the changed properties second.
        var player = playerAndUpdatedProps[0] as PhotonPlayer;
        var changeProps = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;

        if (player == null || changeProps == null)
        {
            return;
        }

        // The key is built per character, so character 2 watches "exp_in_battle2". This runs on
        // every client, so each one recomputes the level and draws skill choices, but only the
        // local player or the owning client acts on them.
        if (photonView.owner == player && changeProps.ContainsKey("exp_in_battle" + characterState.characterID.ToString()))
        {
            exp = photonView.owner.GetExpInBattle(characterState.characterID);
            ComputeLevelAndProcess();
        }
    }

    public void ReceiveExpInBattle(ReceiveExpType _type, int expAmount)
    {
        // Integer math drops fractions. For example, 50 exp with a bonus of 20 gives 50 + 1000/100
        // = 60.
        int totalExpAmount = expAmount + expAmount * bonusExp / 100;
        photonView.RPC("RPCAddExpInBattle", photonView.owner, totalExpAmount);
    }

    public void PopupExpHUD(ReceiveExpType _type, int expAmount)
    {
        // On all other characters this does nothing, since they have no notice queue.
        if(isCultivateMatch && photonView.owner == PhotonNetwork.player && characterState.characterID == 0){
            receiveExpQueue.Enqueue(new KeyValuePair<ReceiveExpType, int>(_type, expAmount));
        }
    }

    [PunRPC]
    private void RPCAddExpInBattle(int expAmount)
    {
    }

    public void DecentralizedAddExpInBattle(ReceiveExpType _type, int expAmount)
    {
        // Only the owning client writes the total, and only while the character is ALIVE. Level
        // changes follow when OnPhotonPlayerPropertiesChanged sees the matching key.
        if (!photonView.isMine)
        {
            return;
        }

        if (characterState.CurrentState != CharacterStateType.ALIVE)
        {
            return;
        }

        // Reads the stored total, adds the amount and writes it back. It does not use the cached
        // exp field.
        photonView.owner.SetExpInBattle(characterState.characterID, photonView.owner.GetExpInBattle(characterState.characterID) + expAmount);
    }

    private void ExpInBattleLevelUp(int level)
    {
        // Receives a level just left. A choice is offered only if the first unfilled slot unlocks
        // exactly at that level.
        maxLevel = level;
        // Falls back to the first slot when no slot is reachable. In that case the level check
        // below usually returns. For example, with slots at levels 2, 4 and 6, leaving level 3
        // finds slot 4 above the maximum, falls back to slot 2, and 2 != 3 ends the call.
        currentInfo = FindCurrentNode();
        if(currentInfo == null)
        {
            currentInfo = equippedSkills.First.Value;
        }

        if(currentInfo.level != maxLevel)
        {
            return;
        }

        // 選被動技能
        ChooseSelectSkills();
    }

    private void ChooseSelectSkills()
    {
        // Uses the random box whose level matches the slot being filled.
        var skillRandomBox = ServerNetworkManager.Instance.SkillRandomBoxBundleList.Find(s => s.level == currentInfo.level);
        if (skillRandomBox == null)
        {
            Debug.LogError("Skill random box data error");
            return;
        }

        // Copies the weights so that the removals below do not change the shared table.
        var box = new Dictionary<string, int>();
        foreach (var pair in skillRandomBox.randomBox)
        {
            box.Add(pair.Key, pair.Value);
        }

        // 如果已經有主動技能，就不能出主動技能了
        var skillIDs = new List<string>(box.Keys);
        // Iterates over a snapshot of the keys because entries are removed from box during the
        // loop.
        foreach (var skillID in skillIDs)
        {
            var skill = ServerNetworkManager.Instance.SkillBundleList.Find(s => s.SkillId.ToString() == skillID);
            if (skill == null)
            {
                Debug.LogError("invalid skill id:" + skillID);
                continue;
            }

            // Once any slot holds an active skill, every active skill is dropped from the
            // candidates.
            if (CheckActiveSkill() && skill.SkillType == (int)SkillModel.SkillGroupType.ACTIVE)
            {
                box.Remove(skillID);
                continue;
            }

            // 先決條件 前置技能
            if ((skill.PreSkillId != -1 && !CheckPrevSkill(skill.PreSkillId.ToString())))
            {
                box.Remove(skillID);
                continue;
            }
        }

        // 濾掉「不可同時擁有」的技能
        foreach (var s in equippedSkills)
        {
            // Covers each filled slot whose skill is also in this box. That skill and every skill
            // it lists as forbidden while held are removed.
            if(!s.isDone || s.skill == null)
            {
                continue;
            }

            string _skillID = s.skill.SkillId.ToString();
            if (box.ContainsKey(_skillID))
            {
                var skill = ServerNetworkManager.Instance.SkillBundleList.Find(p => p.SkillId.ToString() == _skillID);
                if (skill != null && skill.ParseOtherForbidedSkillsWhenHolding != null)
                {
                    for (int i = 0; i < skill.ParseOtherForbidedSkillsWhenHolding.Length; ++i)
                    {
                        if (box.ContainsKey(skill.ParseOtherForbidedSkillsWhenHolding[i]))
                        {
                            box.Remove(skill.ParseOtherForbidedSkillsWhenHolding[i]);
                        }
                    }
                }

                // 已經有的技能是不能出現在類別中的
                box.Remove(_skillID);
            }
        }

        // 濾掉「不可同時擁有」的技能 (角色自身先天技能)
        if (photonView.owner == PhotonNetwork.player && characterState.characterID == 0)
        {
            // Also removes the selected hero's innate holding skills, but only for the local
            // player's characterID 0.
            HeroSkillModel heroSkill = ServerNetworkManager.Instance.HeroSkillBundleList.Find(s => s.HeroId == ServerNetworkManager.Instance.SelectedHero.heroID);
            if (heroSkill != null && heroSkill.parseHoldingSkills.Length > 0)
            {
                for (int i = 0; i < heroSkill.parseHoldingSkills.Length; ++i)
                {
                    if (box.ContainsKey(heroSkill.parseHoldingSkills[i]))
                    {
                        box.Remove(heroSkill.parseHoldingSkills[i]);
                    }
                }
            }
        }

        // 種子要夠多
        if(box.Count < 3)
        {
            Debug.LogError("Skills seed is not enough");
            return;
        }

        randomResult = new List<string>();
        // A duplicate draw is simply discarded and drawn again until three distinct IDs are
        // collected.
        while(randomResult.Count < 3)
        {
            var skillID = GetRandomSkill(box);
            if(randomResult.Contains(skillID))
            {
                continue;
            }

            randomResult.Add(skillID);
        }

        // The local player gets the selection panel. A non-zero character owned by this client
        // picks right away, and Random.Range with an int max of 3 gives 0, 1 or 2. In every other
        // case nothing is picked on this client.
        if (photonView.owner == PhotonNetwork.player && characterState.characterID == 0)
        {
            uiViewSkillsHUD.ShowSelectingPart(randomResult);
        }
        else if(photonView.isMine && characterState.characterID != 0)
        {
            // Bot
            SelectedSkill(UnityEngine.Random.Range(0, 3));
        }
    }

    /// <summary>
    /// Does a weighted draw. With weights A=1, B=3 and C=6, the sum is 10 and randomNum falls in 1
    /// to 10: 1 gives A, 2 to 4 give B, and 5 to 10 give C. An empty dictionary returns null.
    /// </summary>
    public string GetRandomSkill(Dictionary<string, int> _seed)
    {
        //get sum
        int sum = 0;
        foreach (KeyValuePair<string, int> pair in _seed)
        {
            sum += pair.Value;
        }

        int randomNum = UnityEngine.Random.Range(1, sum + 1);

        int accur = 0;

        foreach (KeyValuePair<string, int> pair in _seed)
        {
            accur += pair.Value;
            if (accur >= randomNum)
            {
                return pair.Key;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true when any slot, filled or not, holds the given skill ID.
    /// </summary>
    private bool CheckSkillStatus(string _skillID)
    {
        foreach(var s in equippedSkills)
        {
            if(s.skill != null && s.skill.SkillId.ToString() == _skillID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Prerequisite check that is true when any slot holds the given skill ID.
    /// </summary>
    private bool CheckPrevSkill(string _prevSkillID)
    {
        foreach (var s in equippedSkills)
        {
            if (s.skill != null && s.skill.SkillId.ToString() == _prevSkillID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true once any slot holds a skill of the ACTIVE group.
    /// </summary>
    private bool CheckActiveSkill()
    {
        foreach (var s in equippedSkills)
        {
            if (s.skill != null && s.skill.SkillType == (int)SkillModel.SkillGroupType.ACTIVE)
            {
                return true;
            }
        }
        return false;
    }

    private equippedSkillInfo FindCurrentNode()
    {
        // Walks to the first slot not yet done. Because slots fill in order, every slot before it
        // is filled.
        LinkedListNode<equippedSkillInfo> currentNode = equippedSkills.First;
        while (currentNode != null)
        {
            if (!currentNode.Value.isDone)
            {
                break;
            }
            currentNode = currentNode.Next;
        }

        // Returns null when all slots are done or when the next slot unlocks above maxLevel.
        if(currentNode == null || currentNode.Value.isDone || currentNode.Value.level > maxLevel)
        {
            return null;
        }

        return currentNode.Value;
    }

    public void SelectedSkill(int index)
    {
        // The index comes from the selection UI or from the bot's random pick, and must be 0 to 2.
        string skillID = randomResult[index];
        currentInfo.skill = ServerNetworkManager.Instance.SkillBundleList.Find(s => s.SkillId.ToString() == skillID);
        currentInfo.isDone = true;

        ComputePassiveSkill();

        if (photonView.owner == PhotonNetwork.player && characterState.characterID == 0)
        {
            // The UI position is the slot's level minus one, so a slot unlocking at level 3 shows
            // at position 2.
            uiViewSkillsHUD.ShowSelectedSkill(currentInfo.level-1, index);
        }

        // When further levels were passed while this pick was pending, the next slot is offered
        // right away. Otherwise the local player's selection panel is closed.
        if(currentInfo.level < maxLevel)
        {
            currentInfo = FindCurrentNode();
            ChooseSelectSkills();
        }
        else if(photonView.owner == PhotonNetwork.player && characterState.characterID == 0)
        {
            uiViewSkillsHUD.SetSelectingPartStatus(false);
        }
    }

    public void ApplyBonusExpInBattle(int bonusAmount)
    {
        // A percentage. For example, 20 adds one fifth to later ReceiveExpInBattle amounts.
        bonusExp = bonusAmount;
    }

    public ExpInBattleLevelUpModel GetLevelUpModel()
    {
        // Returns the table row for the current level, or null if the table has none.
        var model = ServerNetworkManager.Instance.ExpInBattleLevelUpBundleList.Find(m => m.level == level);
        return model;
    }

    private void ComputeLevelAndProcess()
    {
        // Walks the table and subtracts each row's levelup_exp until the rest fits within a row.
        // With rows of 100, 150 and 200, exp 180 leaves 80 at row 1, giving level 2 and a process
        // of about 0.53.
        int _exp = Exp;

        for(int i = 0; i < ServerNetworkManager.Instance.ExpInBattleLevelUpBundleList.Count; ++i)
        {
            var model = ServerNetworkManager.Instance.ExpInBattleLevelUpBundleList[i];
            if(_exp < model.levelup_exp)
            {
                level = i+1;
                process = (float)_exp / (float)model.levelup_exp;
                break;
            }
            else if(i == ServerNetworkManager.Instance.ExpInBattleLevelUpBundleList.Count - 1)
            {
                process = 1f;
                level = i+1;
                break;
            }
            _exp -= model.levelup_exp;    // 代表打到下一等了
        }

        // Level-ups only fire upward. If exp drops, level falls but prevLevel is kept until Reset.
        if(level > prevLevel)
        {
            // Each level left is passed in turn, so the skill slot tied to it is offered; a slot
            // still waiting for a pick holds the later ones, which follow through SelectedSkill.
            for (int passed = prevLevel; passed < level; passed++)
            {
                ExpInBattleLevelUp(passed);
            }
            prevLevel = level;
        }
    }

    public void ComputePassiveSkill()
    {
        // Rebuilds every bonus from zero, so calling it again after each pick never counts a skill
        // twice.
        enhanceTreatment = 0;
        enhanceAttack = 0;
        enhanceHp = 0;
        enhanceSpeed = 0;
        enhanceWeaponPower = new Dictionary<string, float>();
        enhanceWeaponWeight = new Dictionary<string, int>();
        enhanceAmmo = new Dictionary<string, int>();

        foreach(var e in equippedSkills)
        {
            if (!e.isDone)
            {
                continue;
            }

            // Bonuses are summed by SkillActiveTypeKey over filled slots, and skills whose key is
            // not a PassiveSkillType value add nothing.
            if (e.skill.SkillActiveTypeKey == (int)PassiveSkillType.ENHANCE_TREATMENT)
            {
                //治療時間縮短為【】B%
                enhanceTreatment += float.Parse(e.skill.SkillActiveTypeValue, CultureInfo.InvariantCulture);
            }
            else if (e.skill.SkillActiveTypeKey == (int)PassiveSkillType.ENHANCE_ATTACK)
            {
                //攻擊力提升【】C%
                enhanceAttack += float.Parse(e.skill.SkillActiveTypeValue, CultureInfo.InvariantCulture);
            }
            else if (e.skill.SkillActiveTypeKey == (int)PassiveSkillType.ENHANCE_HP)
            {
                //血量提升【】D%
                enhanceHp += float.Parse(e.skill.SkillActiveTypeValue, CultureInfo.InvariantCulture);
            }
            else if (e.skill.SkillActiveTypeKey == (int)PassiveSkillType.ENHANCE_SPEED)
            {
                //移動速度提升【】E%
                enhanceSpeed += float.Parse(e.skill.SkillActiveTypeValue, CultureInfo.InvariantCulture);
            }
            else if (e.skill.SkillActiveTypeKey == (int)PassiveSkillType.ENHANCE_WEAPON_POWER)
            {
                //【】膛線區域 基本攻擊【】F%
                string[] parseType = e.skill.SkillActiveTypeValue.Split(',');
                // Weapon values are "id,value", so "1,15" adds 15 to PDW_Shotgun. An entry without
                // exactly two parts is skipped.
                if (parseType.Length != 2)
                {
                    continue;
                }

                int weaponID = int.Parse(parseType[0]);
                // The invariant culture makes "1.5" parse the same way under any device locale.
                float value = float.Parse(parseType[1], CultureInfo.InvariantCulture);
                string weaponType = this.weaponType[weaponID];

                if (enhanceWeaponPower.ContainsKey(weaponType))
                {
                    enhanceWeaponPower[weaponType] += value;
                }
                else
                {
                    enhanceWeaponPower.Add(weaponType, value);
                }
            }
            else if (e.skill.SkillActiveTypeKey == (int)PassiveSkillType.ENHANCE_WEAPON_WEIGHT)
            {
                //【】膛線區域 特殊攻擊【】I%
                string[] parseType = e.skill.SkillActiveTypeValue.Split(',');
                if (parseType.Length != 2)
                {
                    continue;
                }

                int weaponID = int.Parse(parseType[0]);
                // Unlike the power bonus, the weight and ammo values are parsed as whole numbers.
                int ratio = int.Parse(parseType[1]);
                string weaponType = this.weaponType[weaponID];

                if (enhanceWeaponWeight.ContainsKey(weaponType))
                {
                    enhanceWeaponWeight[weaponType] += ratio;
                }
                else
                {
                    enhanceWeaponWeight.Add(weaponType, ratio);
                }
            }
            else if (e.skill.SkillActiveTypeKey == (int)PassiveSkillType.ENHANCE_AMMO)
            {
                //【】膛線區域 裝彈數【】J
                string[] parseType = e.skill.SkillActiveTypeValue.Split(',');
                if (parseType.Length != 2)
                {
                    continue;
                }

                int weaponID = int.Parse(parseType[0]);
                int increaseValue = int.Parse(parseType[1]);
                string weaponType = this.weaponType[weaponID];

                if (enhanceAmmo.ContainsKey(weaponType))
                {
                    enhanceAmmo[weaponType] += increaseValue;
                }
                else
                {
                    enhanceAmmo.Add(weaponType, increaseValue);
                }
            }
        }
    }

    public void Reset()
    {
        // Only the owner resets. Other clients pick up the new total through the property change.
        if (!photonView.isMine)
        {
            return;
        }

        // Zeroing the stored total brings level and process back through ComputeLevelAndProcess
        // once the property change arrives.
        photonView.owner.SetExpInBattle(characterState.characterID, 0);

        // Rebuilds the same empty slots and zero bonuses that Awake sets up.
        equippedSkills = new LinkedList<equippedSkillInfo>();
        for (int i = 0; i < ServerNetworkManager.Instance.SkillRandomBoxBundleList.Count; i++)
        {
            equippedSkillInfo newInfo = new equippedSkillInfo();
            newInfo.level = ServerNetworkManager.Instance.SkillRandomBoxBundleList[i].level;
            newInfo.skill = null;
            newInfo.isDone = false;
            equippedSkills.AddLast(newInfo);
        }
        enhanceTreatment = 0;
        enhanceAttack = 0;
        enhanceHp = 0;
        enhanceSpeed = 0;
        enhanceWeaponPower = new Dictionary<string, float>();
        enhanceWeaponWeight = new Dictionary<string, int>();
        enhanceAmmo = new Dictionary<string, int>();

        timer = 0f;
        level = 1;
        prevLevel = 1;
        process = 0f;
        
        // Clears the slot in progress so that no pending pick carries over.
        currentInfo = null;
    }
}

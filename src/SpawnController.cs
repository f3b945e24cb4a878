/*
 * Spawns and respawns characters and pickup props for a networked match. InitializeAfterMapLoad
 * sorts the scene's SpawnPoint objects into per-type position lists. It then spawns the player's
 * character, the props and the AI fill-ins, and starts three periodic coroutines. Each prop slot
 * is tracked by index in a room custom property: -1 means the prop is present, and a
 * PhotonNetwork.time value records when it was taken, written by the LetXWaitForRespawn methods.
 * The Spawn methods re-create a slot once its wait has passed, and characters take the least-used
 * character spawn point.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class SpawnController : MonoBehaviour
{
    /// <summary>
    /// Pairs a character spawn point with how many times it has been handed out, so spawning can
    /// prefer the least-used point.
    /// </summary>
    private class PositionAndUsage
    {
        public Transform characterPosition;
        public int usedTime;
    }

    [SerializeField]
    string characterPrefabName = "Character";
    /// <summary>
    /// Filled by InitializeAfterMapLoad, then shuffled once so that points tied on usedTime come
    /// out in a random order.
    /// </summary>
    private List<PositionAndUsage> characterPositions = new List<PositionAndUsage>();
    [SerializeField]
    List<string> aiCharacterHeroIDs = new List<string>();
    private int aiCharacterSeed;
    /// <summary>
    /// Index id - 1 holds the nickname for the AI character whose characterID is id.
    /// </summary>
    private List<string> aiCharacterNickName = new List<string>();

    [SerializeField]
    string explosiveBoxPrefabName = "Explosion Cube";
    private List<Transform> explosiveBoxPositions = new List<Transform>();
    [SerializeField]
    double explosiveBoxRespawnPeriod = 3;

    [SerializeField]
    string randomItemBoxPrefabName = "Random Item Cube";
    private List<Transform> randomItemBoxesPositions = new List<Transform>();
    [SerializeField]
    List<string> itemTypesForRandomItemBox = new List<string>();
    [SerializeField]
    double randomItemBoxRespawnPeriod = 3;
    /// <summary>
    /// Cap on RandomItem objects alive at once; -1 turns the cap off.
    /// </summary>
    [SerializeField]
    int maxNumberRandomItemBox = 2;
    public List<string> ItemTypesForRandomItemBox { get { return itemTypesForRandomItemBox; } }

    [SerializeField]
    string medicalKitPrefabName = "Medical Kit";
    private List<Transform> medicalKitPositions = new List<Transform>();
    [SerializeField]
    double medicalKitRespawnPeriod = 3;

    [SerializeField]
    string expBoxPrefabName = "Exp box";
    private List<Transform> expBoxPositions = new List<Transform>();

    private TimeController timeController;
    private TeamController teamController;

    void Awake()
    {
        timeController = FindObjectOfType<TimeController>();
        teamController = FindObjectOfType<TeamController>();
    }

    /// <summary>
    /// Expects the map's SpawnPoint objects to exist already. The position lists are only appended
    /// to, so a second call would add every point twice.
    /// </summary>
    public void InitializeAfterMapLoad()
    {
        foreach (SpawnPoint s in FindObjectsOfType<SpawnPoint>())
        {
            if (s.type == SpawnPoint.SpawnPointType.CHARACTER_SPAWN)
            {                
                PositionAndUsage pu = new PositionAndUsage();
                pu.characterPosition = s.transform;
                pu.usedTime = 0;
                characterPositions.Add(pu);
            }
            else if (s.type == SpawnPoint.SpawnPointType.EXPLOSIVE_BOX_SPAWN) explosiveBoxPositions.Add(s.transform);
            else if (s.type == SpawnPoint.SpawnPointType.MEDICAL_BOX_SPAWN) medicalKitPositions.Add(s.transform);
            else if (s.type == SpawnPoint.SpawnPointType.RANDOM_BOX_SPAWN) randomItemBoxesPositions.Add(s.transform);
            else if (s.type == SpawnPoint.SpawnPointType.EXP_BOX_SPAWN) expBoxPositions.Add(s.transform);
        }

        // Must run before any AI spawn, because SpawnAICharacter indexes into the nickname list.
        GenerateAINickname();
        // Shuffling before the first spawn makes the first pick among the all-zero usage counts
        // random.
        Shuffle(characterPositions);
        SpawnCharacter();
        SpawnExplosiveBoxes();
        SpawnRandomItemBoxes();
        SpawnMedicalKits();
        SpawnExpInBattle();

        aiCharacterSeed = UnityEngine.Random.Range(0, 100);

        // Each call spawns at most one AI, so calling once per possible AI slot (NumberOfPlayers -
        // 1) fills every missing slot now instead of one per coroutine tick.
        for (int i = 0; i < RealtimeNetworkManager.NumberOfPlayers - 1; ++i) 
            CheckRespawnableAICharacters();

        // Props are checked every second, exp boxes at the server-configured interval, and AI
        // characters every 5 seconds.
        StartCoroutine(CheckRespawnablePropsCoroutine(1));
        StartCoroutine(CheckRespawnableExpInBattleCoroutine(ServerNetworkManager.Instance.gameConstantConfig.revive_per_x_seconds));
        StartCoroutine(CheckRespawnableAICharactersCoroutine(5));

        PhotonNetwork.player.SetElo(0, ServerNetworkManager.Instance.Elo);
    }

    /// <summary>
    /// In-place Fisher–Yates shuffle: n walks down from Count, and a random element from [0, n) is
    /// swapped into index n - 1. For 3 items, the first pass moves one of indices 0..2 to index 2.
    /// Lists of 0 or 1 items stay unchanged.
    /// </summary>
    private void Shuffle<T>(List<T> list)
    {
        System.Random random = new System.Random();
        int n = list.Count;
        while (n > 1)
        {
            int k = random.Next(n);
            n--;
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    private IEnumerator CheckRespawnablePropsCoroutine(float period)
    {
        while (true)
        {
            yield return new WaitForSeconds(period);

            SpawnExplosiveBoxes();
            SpawnRandomItemBoxes();
            SpawnMedicalKits();
        }
    }

    private IEnumerator CheckRespawnableExpInBattleCoroutine(float period)
    {
        while (true)
        {
            yield return new WaitForSeconds(period);

            SpawnExpInBattle();
        }
    }

    private IEnumerator CheckRespawnableAICharactersCoroutine(float period)
    {
        while (true)
        {
            yield return new WaitForSeconds(period);

            CheckRespawnableAICharacters();
        }
    }

    /// <summary>
    /// Keeps the number of AI characters (characterID != 0) equal to NumberOfPlayers minus the
    /// connected players. Example: 4 slots and 2 players means 2 AI are wanted; with only id 1
    /// alive, id 2 is spawned. If a third player joins, 1 AI is wanted, so AIs are destroyed until
    /// one remains.
    /// </summary>
    public void CheckRespawnableAICharacters()
    {
        if (!PhotonNetwork.isMasterClient) return;

        // No AI is added or removed once the match is ending.
        if (timeController.timerMode == TimeController.TimerModeType.ENDING) return;

        int numberOfAIPlayers;
        numberOfAIPlayers = RealtimeNetworkManager.NumberOfPlayers - PhotonNetwork.playerList.Length;

        List<int> ids = new List<int>();
        foreach (CharacterState cs in FindObjectsOfType<CharacterState>())
            if (cs.characterID != 0)
                ids.Add(cs.characterID);

        // Takes the lowest free id in 1..NumberOfPlayers-1 and spawns only that one per call.
        if (ids.Count < numberOfAIPlayers)
        {
            for (int i = 1; i <= RealtimeNetworkManager.NumberOfPlayers - 1; ++i)
            {
                if (!ids.Contains(i))
                {
                    
                    SpawnAICharacter(i); 
                    ids.Add(i);
                    break;
                }
            }
        }

        // Removal pass: each AI found while ids.Count still exceeds the target is destroyed, and
        // its id is dropped from ids until the counts match.
        foreach (CharacterState cs in FindObjectsOfType<CharacterState>())
        {
            if (cs.characterID != 0)
            {
                if (numberOfAIPlayers < ids.Count)
                {
                    // Flagged before the destroy so the AssignTeam rebalance that follows ignores
                    // this character.
                    cs.GetComponent<CharacterTeam>().ShouldNotAssignedToAnyTeam = true;

                    PhotonNetwork.Destroy(cs.GetComponent<PhotonView>());
                    teamController.AssignTeam();

                    // Mines are matched by both character id and owning player, because every
                    // player's own character has id 0, so an id alone does not identify an owner.
                    foreach (Mine mine in FindObjectsOfType<Mine>())
                    {
                        if (cs.characterID == mine.OwnerCharacterID &&
                            cs.OwnerPhotonPlayer == mine.OwnerPlayer)
                        {
                            PhotonNetwork.Destroy(mine.GetComponent<PhotonView>());
                        }
                    }
                    ids.Remove(cs.characterID);
                }
            }
        }
    }

    /// <summary>
    /// One name per AI id from 1 to NumberOfPlayers - 1, with the id passed to GetRandomName.
    /// </summary>
    private void GenerateAINickname()
    {
        aiCharacterNickName = new List<string>();

        for (int i = 0; i < RealtimeNetworkManager.NumberOfPlayers - 1; ++i)
        {
            aiCharacterNickName.Add(ServerNetworkManager.Instance.GetRandomName(i + 1));
        }
    }

    /// <summary>
    /// Slot i uses the room key "explosive_box_i". A box is created when the key is absent, or when
    /// more than explosiveBoxRespawnPeriod seconds have passed since it was taken, and no live
    /// Explosive already carries identifier i. Example: taken at time 100 with a period of 3, the
    /// check at 103.5 gives 3.5 &gt; 3 and the box respawns. The slot index is sent as
    /// instantiation data.
    /// </summary>
    private void SpawnExplosiveBoxes()
    {
        if (!PhotonNetwork.isMasterClient) return;

        for (int i = 0; i < explosiveBoxPositions.Count; ++i)
        {
            string key = "explosive_box_" + i.ToString();

            if (!PhotonNetwork.room.CustomProperties.ContainsKey(key) || 
                CalcTimePassed((double)PhotonNetwork.room.CustomProperties[key]) > explosiveBoxRespawnPeriod)
            {
                bool isAlreadyExisting = false;
                foreach (Explosive explosive in FindObjectsOfType<Explosive>())
                {
                    if (explosive.Identifier == i) 
                        isAlreadyExisting = true;
                }

                if (isAlreadyExisting) continue;

                // Marks the slot present (-1) before instantiating, so CalcTimePassed returns -1
                // and later checks skip it until a LetXWaitForRespawn call records a time.
                PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, - 1d } }, null, false);
                PhotonNetwork.InstantiateSceneObject(explosiveBoxPrefabName, explosiveBoxPositions[i].position, Quaternion.Euler(0, 0, 0), 0, new object[] { i });
            }
        }
    }

    /// <summary>
    /// Uses the same slot scheme with "random_box_i" keys. It also enforces the global cap and
    /// sends a randomly chosen item type along with the index.
    /// </summary>
    private void SpawnRandomItemBoxes()
    {
        if (!PhotonNetwork.isMasterClient) return;

        for (int i = 0; i < randomItemBoxesPositions.Count; ++i)
        {
            string key = "random_box_" + i.ToString();

            if (!PhotonNetwork.room.CustomProperties.ContainsKey(key) || 
                CalcTimePassed((double)PhotonNetwork.room.CustomProperties[key]) > randomItemBoxRespawnPeriod)
            {
                // With a cap of 2 and two RandomItem objects alive, due slots are skipped until
                // one is taken.
                if (FindObjectsOfType<RandomItem>().Length >= maxNumberRandomItemBox
                    && maxNumberRandomItemBox != -1) continue;
                
                bool isAlreadyExisting = false;
                foreach (RandomItem rb in FindObjectsOfType<RandomItem>())
                {
                    if (rb.Identifier == i)
                        isAlreadyExisting = true;
                }

                if (isAlreadyExisting) continue;

                // The int overload of Range excludes its maximum, so any index can be picked; the
                // list needs at least one entry.
                string targetItemType = itemTypesForRandomItemBox[UnityEngine.Random.Range(0, itemTypesForRandomItemBox.Count)];

                PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, - 1d } }, null, false);
                PhotonNetwork.InstantiateSceneObject(randomItemBoxPrefabName, randomItemBoxesPositions[i].position, Quaternion.Euler(0, 0, 0), 0, new object[] { i, targetItemType });
            }
        }
    }

    /// <summary>
    /// Uses the same slot scheme as the other props, with "medical_kit_i" keys.
    /// </summary>
    private void SpawnMedicalKits()
    {
        if (!PhotonNetwork.isMasterClient) return;

        for (int i = 0; i < medicalKitPositions.Count; ++i)
        {
            string key = "medical_kit_" + i.ToString();
            if (!PhotonNetwork.room.CustomProperties.ContainsKey(key) || 
                CalcTimePassed((double)PhotonNetwork.room.CustomProperties[key]) > medicalKitRespawnPeriod)
            {
                bool isAlreadyExisting = false;
                foreach (MedicalKit medicalKit in FindObjectsOfType<MedicalKit>())
                {
                    if (medicalKit.Identifier == i) 
                        isAlreadyExisting = true;
                }

                if (isAlreadyExisting) continue;

                PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, - 1d } }, null, false);
                PhotonNetwork.InstantiateSceneObject(medicalKitPrefabName, medicalKitPositions[i].position, Quaternion.Euler(0, 0, 0), 0, new object[] { i });
            }
        }
    }

    /// <summary>
    /// Runs only in TEAM_ARENA while the timer is in FIGHTING, with the same slot scheme on
    /// "exp_box_i" keys.
    /// </summary>
    private void SpawnExpInBattle()
    {
        if (!PhotonNetwork.isMasterClient) return;

        if (RealtimeNetworkManager.Instance.GameplayMode != GameplayModeType.TEAM_ARENA) return;
        if (timeController.timerMode != TimeController.TimerModeType.FIGHTING) return;

        for (int i = 0; i < expBoxPositions.Count; ++i)
        {
            string key = "exp_box_" + i.ToString();
            if (!PhotonNetwork.room.CustomProperties.ContainsKey(key) ||
                CalcTimePassed((double)PhotonNetwork.room.CustomProperties[key]) > medicalKitRespawnPeriod)
            {
                bool isAlreadyExisting = false;
                foreach (ExpInBattle expBox in FindObjectsOfType<ExpInBattle>())
                {
                    if (expBox.Identifier == i)
                        isAlreadyExisting = true;
                }

                if (isAlreadyExisting) continue;

                PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, -1d } }, null, false);
                PhotonNetwork.InstantiateSceneObject(expBoxPrefabName, expBoxPositions[i].position, Quaternion.Euler(0, 0, 0), 0, new object[] { i });
            }
        }
    }

    /// <summary>
    /// Records the current Photon time for a taken box. It writes only while CalcTimePassed gives
    /// -1 for the slot (marked present, or Photon time not yet available), so repeated calls do not
    /// restart a running wait.
    /// </summary>
    public void LetExplosiveBoxWaitForRespawn(int identifier)
    {
        if (!PhotonNetwork.isMasterClient) return;

        string key = "explosive_box_" + identifier.ToString();

        if (PhotonNetwork.room.CustomProperties.ContainsKey(key) && 
            CalcTimePassed((double)PhotonNetwork.room.CustomProperties[key]) == -1)
        {
            PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, PhotonNetwork.time } }, null, false);
        }
    }

    /// <summary>
    /// Same as LetExplosiveBoxWaitForRespawn, for "random_box_" keys.
    /// </summary>
    public void LetRandomItemBoxWaitForRespawn(int identifier)
    {
        if (!PhotonNetwork.isMasterClient) return;

        string key = "random_box_" + identifier.ToString();

        if (PhotonNetwork.room.CustomProperties.ContainsKey(key) &&
            CalcTimePassed((double)PhotonNetwork.room.CustomProperties[key]) == -1)
        {
            PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, PhotonNetwork.time } }, null, false);
        }
    }

    /// <summary>
    /// Same as LetExplosiveBoxWaitForRespawn, for "medical_kit_" keys.
    /// </summary>
    public void LetMedicalKitWaitForRespawn(int identifier)
    {
        if (!PhotonNetwork.isMasterClient) return;

        string key = "medical_kit_" + identifier.ToString();

        if (PhotonNetwork.room.CustomProperties.ContainsKey(key) &&
            CalcTimePassed((double)PhotonNetwork.room.CustomProperties[key]) == -1)
        {
            PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, PhotonNetwork.time } }, null, false);
        }
    }

    /// <summary>
    /// Same as LetExplosiveBoxWaitForRespawn, for "exp_box_" keys.
    /// </summary>
    public void LetExpInBattleWaitForRespawn(int identifier)
    {
        if (!PhotonNetwork.isMasterClient) return;

        string key = "exp_box_" + identifier.ToString();
        if (PhotonNetwork.room.CustomProperties.ContainsKey(key) &&
            CalcTimePassed((double)PhotonNetwork.room.CustomProperties[key]) == -1)
        {
            PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, PhotonNetwork.time } }, null, false);
        }
    }

    /// <summary>
    /// Returns the seconds elapsed since timeToCheck, or -1 when Photon time is unavailable or the
    /// slot is marked present. Since -1 never exceeds a positive respawn period, both cases hold
    /// the respawn back.
    /// </summary>
    private double CalcTimePassed(double timeToCheck)
    {
        if (!timeController.IsPhotonTimeAvail) return -1;
        if (timeToCheck == -1) return -1;

        return PhotonNetwork.time - timeToCheck;
    }

    /// <summary>
    /// Creates the player's own character with id 0, using their skin and stats, and zeroes the
    /// per-character counters under index 0.
    /// </summary>
    private void SpawnCharacter()
    {
        // OrderBy is stable, so among points tied on usedTime the shuffled list order decides;
        // usages [1, 0, 0] pick the second point.
        PositionAndUsage pu = characterPositions.OrderBy(n=>n.usedTime).First();
        pu.usedTime +=1;

        Vector3 spawnPosition = pu.characterPosition.position;

        GameObject character = PhotonNetwork.Instantiate(
            characterPrefabName, spawnPosition, Quaternion.identity, 0, new object[] {
                PlayerInfoManager.Instance.GetPhotonCharacterSkin(),
                PlayerInfoManager.Instance.GetPhotonCharacterStat(),
                0 });

        // The first argument matches the character id given at instantiation, so these counters
        // belong to character 0.
        PhotonNetwork.player.SetKillCount(0, 0);
        PhotonNetwork.player.SetDieCount(0, 0);
        PhotonNetwork.player.SetAssistCount(0, 0);
        PhotonNetwork.player.SetScore(0, 0);

        ResetCharacter(character.transform, spawnPosition);
    }

    /// <summary>
    /// Creates AI character id with a random hero skin, an empty stat dictionary and its nickname.
    /// Its counters are zeroed under index id on this player's properties.
    /// </summary>
    private void SpawnAICharacter(int id)
    {
        PositionAndUsage pu = characterPositions.OrderBy(n => n.usedTime).First();
        pu.usedTime += 1;
        
        Vector3 spawnPosition = pu.characterPosition.position;

        int index = UnityEngine.Random.Range(0, aiCharacterHeroIDs.Count);

        Dictionary<string, string> skin = new Dictionary<string, string>();
        skin.Add("skinName", aiCharacterHeroIDs[index]);

        GameObject character = PhotonNetwork.Instantiate(
            characterPrefabName, spawnPosition, Quaternion.identity, 0, new object[] {
                skin,
                new Dictionary<string, int>(),
                id,
                aiCharacterNickName[id - 1] });

        PhotonNetwork.player.SetKillCount(id, 0);
        PhotonNetwork.player.SetDieCount(id, 0);
        PhotonNetwork.player.SetAssistCount(id, 0);
        PhotonNetwork.player.SetScore(id, 0);

        ResetCharacter(character.transform, spawnPosition);
    }

    /// <summary>
    /// Moves an existing character to the least-used spawn point and resets it; nothing new is
    /// instantiated.
    /// </summary>
    public void RespawnCharacter(Transform characterTransform)
    {
        PositionAndUsage pu = characterPositions.OrderBy(n => n.usedTime).First();
        pu.usedTime += 1;

        Vector3 spawnPosition = pu.characterPosition.position;

        ResetCharacter(characterTransform, spawnPosition);
    }

    /// <summary>
    /// Only characters with characterID 0, the id SpawnCharacter gives the player's own character,
    /// become the camera and audio listener target.
    /// </summary>
    private void ResetCharacter(Transform characterTransform, Vector3 spawnPosition)
    {
        characterTransform.GetComponent<CharacterHealth>().Reset();
        characterTransform.GetComponent<CharacterMovement>().Reset(spawnPosition);

        if (characterTransform.GetComponent<CharacterState>().characterID == 0)
            FindObjectOfType<FollowTargetForCamera>().target = characterTransform;

        if (characterTransform.GetComponent<CharacterState>().characterID == 0)
            FindObjectOfType<FollowTargetForAudioListener>().target = characterTransform;
    }
}

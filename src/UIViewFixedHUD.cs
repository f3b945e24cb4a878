/*
 * Shows the in-game HUD: match timer and phase text, the local player's kill/death/assist counts,
 * current weapon and ammo, the room ID in two sizes, and team scores in team modes. Update polls
 * TimeController and the local character's components every frame, and rewrites text only when a
 * cached previous value differs. K/D/A and team scores are not polled; Photon property-change
 * callbacks refresh them through coroutines that wait one frame. The two controllers are found
 * once in Awake. The character components are resolved lazily from PhotonNetwork.player.TagObject.
 */
using Photon;
using ExitGames.Client.Photon;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class UIViewFixedHUD : PunBehaviour
{
    [SerializeField] private RectTransform timeHUD;
    [SerializeField] private Text timeText;
    [SerializeField] private Text timeExplanationText;
    /// <summary>
    /// previousTimeMode and previousTime cache the last shown values so the texts are rewritten
    /// only on change; the -1 start makes the first frame write the timer unless the shown time is
    /// -1.
    /// </summary>
    private TimeController.TimerModeType previousTimeMode;
    private int previousTime = -1;

    [SerializeField] private RectTransform kdaHUD;
    [SerializeField] private Text kdaText;

    [SerializeField] private RectTransform weaponHUD;
    [SerializeField] private Text weaponText;
    private Weapon previousWeapon;
    /// <summary>
    /// _weapon and _ammo hold the last formatted parts, which UpdateWeaponHUD joins again every
    /// frame.
    /// </summary>
    private string _weapon = string.Empty;
    [SerializeField] private Text ammoText;
    private int previousAmmo;
    private int previousMaxAmmo;
    private string _ammo = string.Empty;
    
    [SerializeField] private RectTransform SecsLeft30HUD;
    [SerializeField] private Text SecsLeft30Text;

    [SerializeField] private RectTransform gameIDHUD;
    [SerializeField] private Text gameIDText;

    [SerializeField] private RectTransform smallGameIDHUD;
    [SerializeField] private Text smallGameIDText;

    [SerializeField] private RectTransform teamScoreHUD;
    [SerializeField] private Text myTeamScoreText;
    [SerializeField] private Text enemyTeamScoreText;
    
    private TimeController timeController;
    private ScoreBoardController scoreBoardController;
    
    private CharacterInventory characterInventory;
    private CharacterStat characterStat;
    
    void Awake()
    {
        // Both controllers are looked up once; Update and the team score refresh use them without
        // a null check.
        this.timeController = FindObjectOfType<TimeController>();
        this.scoreBoardController = FindObjectOfType<ScoreBoardController>();
    }

    void Start()
    {
        this.gameIDText.text = string.Format(
            LanguageManager.Instance.GetTextValue("UI.Ingame.GameId"), 
            RealtimeNetworkManager.Instance.CurrentRoomName);
        smallGameIDText.text = string.Format(
            LanguageManager.Instance.GetTextValue("UI.Ingame.roomnum"), 
            RealtimeNetworkManager.Instance.CurrentRoomName);
        // Team score visibility is set once here for the two team modes; UpdateTeamScoreHUD sets
        // it again on each matching room property change.
        if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_DEATHMATCH ||
            RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA)
        {
            teamScoreHUD.gameObject.SetActive(true);
        }
        else
        {
            teamScoreHUD.gameObject.SetActive(false);
        }
        // Fills in K/D/A once at start, since later updates come only from property-change
        // callbacks.
        UpdateKDAHUD();
    }

    void Update()
    {
        UpdateTimeHUD();
        UpdateWeaponHUD();
        UpdateGameIDHUD();
    }

    void UpdateTimeHUD()
    {
        int timeToShow = this.timeController.CalcTimeToShow();
        if (previousTime != timeToShow)
        {
            timeText.text = ConverstSecToString(timeToShow);
            previousTime = timeToShow;
            if (timeController.timerMode == TimeController.TimerModeType.FIGHTING)
            {
                // The remaining-time warning appears at 30, 3, 2 and 1 seconds. Because this runs
                // only when the value changes, the warning stays up for that whole second and
                // hides on the next value, such as 29.
                if (timeToShow == 30 || timeToShow == 3 || timeToShow == 2 || timeToShow == 1)
                {
                    SecsLeft30HUD.gameObject.SetActive(true);
                    SecsLeft30Text.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Ingame.LeftTime"), timeToShow);
                }
                else
                {
                    SecsLeft30HUD.gameObject.SetActive(false);
                }
            }
            else
            {
                SecsLeft30HUD.gameObject.SetActive(false);
            }
        }
        if (previousTimeMode != timeController.timerMode)
        {
            // Modes without a case leave the previous explanation text.
            switch (timeController.timerMode)
            {
                case TimeController.TimerModeType.WAITING_OTHERS:
                    timeExplanationText.text =
                        LanguageManager.Instance.GetTextValue("UI.Ingame.timer_waiting");
                    break;
                case TimeController.TimerModeType.READY_FOR_FIGHT:
                    timeExplanationText.text =
                        LanguageManager.Instance.GetTextValue("UI.Ingame.timer_ready");
                    break;
                case TimeController.TimerModeType.FIGHTING:
                    timeExplanationText.text =
                        LanguageManager.Instance.GetTextValue("UI.Ingame.timer_playing");
                    break;
                case TimeController.TimerModeType.ENDING:
                    timeExplanationText.text =
                        LanguageManager.Instance.GetTextValue("UI.Ingame.timer_ending");
                    break;
            }
            previousTimeMode = this.timeController.timerMode;
        }
    }

    /// <summary>
    /// Splits seconds into zero-padded minutes and seconds: 125 gives min 2 and sec 5, so "02:05".
    /// D2 sets only a minimum width, so 6000 gives "100:00".
    /// </summary>
    static string ConverstSecToString(int time)
    {
        int min = time / 60;
        int sec = time - (min * 60);

        return string.Format("{0:D2}:{1:D2}", min, sec);
    }

    void UpdateKDAHUD()
    {
        this.kdaText.text = string.Format("{0}/{1}/{2}",
            PhotonNetwork.player.GetKillCount(0),
            PhotonNetwork.player.GetDieCount(0),
            PhotonNetwork.player.GetAssistCount(0));
    }

    private System.Collections.IEnumerator UpdateKDAHUDAfter1TickCoroutine()
    {
        // yield return -1 delays the read by one frame.
        yield return -1;
        UpdateKDAHUD();
    }

    void UpdateWeaponHUD()
    {
        // Returns until the client is connected and the local avatar's GameObject has been set in
        // TagObject.
        if (!PhotonNetwork.connected || PhotonNetwork.player == null || PhotonNetwork.player.TagObject == null)
        {
            return;
        }
        
        // Found components are cached; while one is missing, every frame retries the lookup and
        // returns early.
        if (this.characterInventory == null)
        {
            this.characterInventory =
                ((GameObject) PhotonNetwork.player.TagObject).GetComponent<CharacterInventory>();
        }

        if (this.characterInventory == null || this.characterInventory.CurrentWeapon == null)
        {
            return;
        }

        if (this.characterStat == null)
        {
            this.characterStat = 
                ((GameObject) PhotonNetwork.player.TagObject).GetComponent<CharacterStat>();
        }

        if (this.characterStat == null)
        {
            return;
        }

        // The localized name key is "UI.Ingame.weapon_" plus WeaponShowName, and it is looked up
        // only when the weapon reference changes.
        if (previousWeapon != characterInventory.CurrentWeapon)
        {
            //무기 바뀌면 바뀐 무기 이름으로 다시 로드
            _weapon = LanguageManager.Instance.GetTextValue("UI.Ingame.weapon_" + characterInventory.CurrentWeapon.WeaponShowName);
            previousWeapon = characterInventory.CurrentWeapon;
        }

        if (previousMaxAmmo != characterInventory.CurrentWeapon.MaxAmmo ||
            previousAmmo != characterInventory.CurrentWeapon.Ammo)
        {
            // MaxAmmo -1 is shown as ∞/∞; other values show ammo over max, for example 12/30.
            if (characterInventory.CurrentWeapon.MaxAmmo == -1)
            {
                _ammo = "∞/∞";
            }
            else
            {
                _ammo = string.Format("{0}/{1}",
                    characterInventory.CurrentWeapon.Ammo,
                    characterInventory.CurrentWeapon.MaxAmmo);
            }

            previousMaxAmmo = characterInventory.CurrentWeapon.MaxAmmo;
            previousAmmo = characterInventory.CurrentWeapon.Ammo;
        }
        // The combined text is assigned every frame, even when neither part changed.
        weaponText.text = _weapon + " " + _ammo;
    }

    /// <summary>
    /// 인게임 게임 ID 보여주기
    /// </summary>
    void UpdateGameIDHUD()
    {
        // The large room ID shows while waiting or getting ready, and the small one while
        // fighting. Neither shows in other modes or when there is no room name.
        if (RealtimeNetworkManager.Instance.CurrentRoomName != null)
        {
            if (this.timeController.timerMode == TimeController.TimerModeType.WAITING_OTHERS || 
                this.timeController.timerMode == TimeController.TimerModeType.READY_FOR_FIGHT)
            {
                gameIDHUD.gameObject.SetActive(true);
                smallGameIDHUD.gameObject.SetActive(false);
            }
            else if (this.timeController.timerMode == TimeController.TimerModeType.FIGHTING)
            {
                gameIDHUD.gameObject.SetActive(false);
                smallGameIDHUD.gameObject.SetActive(true);
            }
            else
            {
                gameIDHUD.gameObject.SetActive(false);
                smallGameIDHUD.gameObject.SetActive(false);
            }
        }
        else
        {
            gameIDHUD.gameObject.SetActive(false);
            smallGameIDHUD.gameObject.SetActive(false);
        }
    }

    void UpdateTeamScoreHUD()
    {
        if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_DEATHMATCH ||
            RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA)
        {
            // activeSelf is checked so SetActive is skipped when the HUD is already shown.
            if (!teamScoreHUD.gameObject.activeSelf)
            {
                teamScoreHUD.gameObject.SetActive(true);
            }
            this.myTeamScoreText.text = this.scoreBoardController.MyTeamScore.ToString();
            this.enemyTeamScoreText.text = this.scoreBoardController.EnemyTeamScore.ToString();
        }
        else
        {
            teamScoreHUD.gameObject.SetActive(false);
        }
    }
    
    private System.Collections.IEnumerator UpdateTeamScoreHUDAfter1TickCoroutine()
    {
        yield return -1;
        UpdateTeamScoreHUD();
    }
    
    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        // Photon packs the player and that player's changed properties into this array. The
        // as-casts give null on a type mismatch, and the next check then returns.
        PhotonPlayer changedPlayer = playerAndUpdatedProps[0] as PhotonPlayer;
        Hashtable changedProps = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;

        if (changedPlayer == null || changedProps == null)
        {
            return;
        }
        
        // Only the local player's own counters feed the K/D/A text.
        if (PhotonNetwork.player == changedPlayer)
        {
            if (changedProps.ContainsKey("score_kill0") ||
                changedProps.ContainsKey("score_die0") ||
                changedProps.ContainsKey("score_assist0") ||
                changedProps.ContainsKey("score0"))
            {
                // Any of the four keys triggers a single refresh, read one frame later.
                StartCoroutine(UpdateKDAHUDAfter1TickCoroutine());
            }
        }
    }
    
    public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        // Team scores refresh when any of these three room keys changes, again one frame later.
        if (propertiesThatChanged.ContainsKey("C1") || 
            propertiesThatChanged.ContainsKey("team_1_score") ||
            propertiesThatChanged.ContainsKey("team_2_score"))
        {
            StartCoroutine(UpdateTeamScoreHUDAfter1TickCoroutine());
        }
    }
}

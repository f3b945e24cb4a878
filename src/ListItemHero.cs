/*
 * Shows one hero card with a row of skin toggles. ShowRootHero builds the list of the root hero
 * and its skins, and turning a toggle on fires SelectSkin, which passes the chosen model to
 * UpdateEntity to fill in the name, bonuses, rank, thumbnail, buttons and arrows. When skins
 * exist, the first toggle is set only after a server request has marked which skins are owned, so
 * the buttons reflect ownership. Swipes and arrow buttons move the index through SwitchSkin, which
 * only changes the toggles and lets SelectSkin redraw. Purchase clicks branch on BuyTypeKey; for
 * skins they end in a server purchase that marks the skin owned and redraws the buttons.
 */
using DG.Tweening;
using LitJson;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ListItemHero : MonoBehaviour {
    /// <summary>
    /// The hero whose card this is. Skin ownership requests and skin purchases are made under its
    /// ID, and skin buttons depend on whether it is owned.
    /// </summary>
    private HeroModel rootHero;
    /// <summary>
    /// Index 0 holds the root hero and index i holds the skin shown by skinToggles[i], so toggle
    /// indices and array indices line up.
    /// </summary>
    private HeroModel[] allHeros;
    /// <summary>
    /// The model currently drawn, root or skin; every button handler acts on it.
    /// </summary>
    private HeroModel referencedHero;

    [SerializeField]
    private Text heroNameText;

    [SerializeField]
    private Image heroRankPlate;

    [SerializeField]
    private Text heroRankText;

    [SerializeField]
    private Color normalColor;

    [SerializeField]
    private Color rareColor;

    [SerializeField]
    private Color heroicColor;

    [SerializeField]
    private Color legendaryColor;

    [SerializeField]
    private Image heroThumbnail;

    [SerializeField]
    private Text heroDescText;

    [SerializeField]
    private Text selectedButtonText;

    [SerializeField]
    private Text notavailButtonText;

    [SerializeField]
    private Text purchaseButtonText;

    [SerializeField]
    private RectTransform selectButton;

    [SerializeField]
    private RectTransform selectedButton;

    [SerializeField]
    private RectTransform notAvailButton;

    [SerializeField]
    private RectTransform purchaseButton;

    [SerializeField]
    private RectTransform discountMark;

    [SerializeField]
    private Text discountText;

    [SerializeField]
    private Transform alert;

    [SerializeField]
    private ToggleGroup skinToggleGroup;

    [SerializeField]
    private Toggle[] skinToggles;

    [SerializeField]
    private RectTransform arrowGroup;
    [SerializeField]
    private CanvasGroup leftArrowGroup;
    [SerializeField]
    private CanvasGroup rightArrowGroup;

    [SerializeField]
    private EventTrigger sliderEventTrigger;

    /// <summary>
    /// Pointer position at drag start, compared with the position at drag end to detect a swipe.
    /// </summary>
    private Vector3 beginDragPosition;

    /// <summary>
    /// Index into both allHeros and skinToggles of the model being shown.
    /// </summary>
    private int currentSkinIndex;

    private Tweener leftArrowLoop;
    private Tweener rightArrowLoop;

    private void Awake() {
        // The drag handlers are added in code so the slider's EventTrigger reports both ends of a
        // swipe.
        EventTrigger.Entry dragBegin = new EventTrigger.Entry();
        dragBegin.eventID = EventTriggerType.BeginDrag;
        dragBegin.callback.AddListener(SliderTriggerBeginDrag);
        sliderEventTrigger.triggers.Add(dragBegin);

        EventTrigger.Entry dragEnd = new EventTrigger.Entry();
        dragEnd.eventID = EventTriggerType.EndDrag;
        dragEnd.callback.AddListener(SliderTriggerDragEnd);
        sliderEventTrigger.triggers.Add(dragEnd);

        // Each arrow image fades out over one second and back again, repeating forever. The
        // CanvasGroup alpha set in RefreshArrowStatus hides or shows the whole arrow on top of
        // this.
        leftArrowGroup.transform.Find("Arrow").GetComponentInChildren<Image>().DOFade(0, 1).SetLoops(-1, LoopType.Yoyo);
        rightArrowGroup.transform.Find("Arrow").GetComponentInChildren<Image>().DOFade(0, 1).SetLoops(-1, LoopType.Yoyo);
    }

    public void ShowRootHero(HeroModel heroModel, bool shouldUpdateButtons, string skin = "") {
        // Turning the toggles off first makes the later isOn = true a change of state, so
        // SelectSkin fires and the card redraws even when the same index is chosen again.
        skinToggleGroup.SetAllTogglesOff();

        rootHero = heroModel;

        // Skin IDs missing from HeroList are left out.
        string[] skinIds = heroModel.AllSkinId == null ? new string[0] : Array.FindAll(heroModel.AllSkinId, id => ServerNetworkManager.Instance.HeroList.Exists(h => h.heroID == id));
        bool hasSkin = skinIds.Length > 0;
        
        // With no skins, the toggles are made invisible through their CanvasGroup rather than
        // deactivated, and the arrows are removed.
        skinToggleGroup.GetComponent<CanvasGroup>().alpha = hasSkin ? 1 : 0;
        arrowGroup.gameObject.SetActive(hasSkin);

        // One slot for the root hero plus one per skin, for example 3 skins give 4 slots. Skins
        // past the toggle count are left out.
        allHeros = new HeroModel[Mathf.Min(skinIds.Length + 1, skinToggles.Length)];
        allHeros[0] = rootHero;

        // Every toggle is registered and rewired, and toggles beyond the slot count are hidden.
        // Listeners are cleared first so repeated calls don't add SelectSkin more than once.
        for (int i = 0; i < skinToggles.Length; ++i) {
            skinToggleGroup.RegisterToggle(skinToggles[i]);

            if (i < allHeros.Length) {
                if (i > 0) {
                    // Slot i maps to skinIds[i - 1] because slot 0 is the root hero; the IDs were
                    // filtered against HeroList above, so this lookup finds a model.
                    allHeros[i] = ServerNetworkManager.Instance.HeroList.Find(h => h.heroID == skinIds[i - 1]);
                }
                skinToggles[i].gameObject.SetActive(true);
            } else {
                skinToggles[i].gameObject.SetActive(false);
            }

            skinToggles[i].onValueChanged.RemoveAllListeners();
            skinToggles[i].onValueChanged.AddListener(SelectSkin);
        }

        currentSkinIndex = 0;
        // A requested skin ID that matches no slot leaves index 0, the root hero.
        if (!string.IsNullOrEmpty(skin)) {
            for (int i = 0; i < allHeros.Length; ++i) {
                if (allHeros[i].heroID == skin) {
                    currentSkinIndex = i;
                    break;
                }
            }

        }

        // With skins, the toggle is set only once ownership comes back or the request fails, so
        // the first draw of a skin already knows isPossessed. Without skins it is set at once.
        if (hasSkin) {
            RefreshHeroSkinsStatus(() => {
                skinToggles[currentSkinIndex].isOn = true;
            });            
        } else {
            skinToggles[currentSkinIndex].isOn = true;
        }
    }

    /// <summary>
    /// Fires on every toggle change. Off events are ignored; the on event finds which toggle is on
    /// and draws its model with buttons.
    /// </summary>
    private void SelectSkin(bool _isSelect) {
        if (_isSelect) {
            for (int i = 0; i < skinToggles.Length; ++i) {
                if (skinToggles[i].isOn) {
                    currentSkinIndex = i;
                    UpdateEntity(allHeros[i], true);
                    break;
                }
            }
        }
    }

    public void SliderTriggerBeginDrag(BaseEventData eventData) {
        beginDragPosition = Input.mousePosition;
    }

    public void SliderTriggerDragEnd(BaseEventData eventData) {
        // Only horizontal distance counts, and a move under 50 pixels either way is treated as a
        // tap. For example, starting at x 200 and ending at 120 gives -80, a leftward swipe that
        // shows the next skin; ending at 260 gives 60 and shows the previous one.
        float offset = Input.mousePosition.x - beginDragPosition.x;
        if (Mathf.Abs(offset) < 50) {
            return;
        }
        SwitchSkin(offset > 0);
    }    

    /// <summary>
    /// _toLeft moves to the previous slot. The index is clamped to the array, so at either end
    /// nothing changes; otherwise turning the toggle on makes SelectSkin redraw. Example: with 3
    /// slots at index 2, a forward step gives 3, which is clamped to 2, equal to the current index,
    /// so nothing changes.
    /// </summary>
    private void SwitchSkin(bool _toLeft) {
        int indexToUse = 0;
        if (_toLeft) {
            indexToUse = currentSkinIndex - 1;
        } else {
            indexToUse = currentSkinIndex + 1;
            // This runs on every forward attempt, including one that the clamp below turns into no
            // move.
            CheckTutorial();
        }
        indexToUse = Mathf.Clamp(indexToUse, 0, allHeros.Length - 1);
        if (indexToUse != currentSkinIndex) {
            currentSkinIndex = indexToUse;
            skinToggles[currentSkinIndex].isOn = true;
        }
    }

    /// <summary>
    /// Draws the given model. The name, bonus lines, rank colours and label, thumbnail and arrows
    /// are always updated; buttons are redrawn only when asked.
    /// </summary>
    public void UpdateEntity(HeroModel heroModel, bool shouldUpdateButtons) {
        referencedHero = heroModel;

        heroNameText.text = LanguageManager.Instance.GetTextValue("Hero." + heroModel.heroID);

        // Each bonus becomes one line: its localized format string filled with the bonus value. An
        // empty list yields a single line with the localized None text.
        string bonusDetailText = string.Empty;
        foreach (var heroBonus in heroModel.bonusList) {
            bonusDetailText = bonusDetailText + "◎ " + string.Format(LanguageManager.Instance.GetTextValue("Bonus." + heroBonus.Key), heroBonus.Value) + "\n";
        }
        if (heroModel.bonusList.Count == 0) {
            bonusDetailText = bonusDetailText + "◎ " + LanguageManager.Instance.GetTextValue("Bonus." + "None");
        }

        heroDescText.text = bonusDetailText;
        // A rank outside these four cases leaves the plate and label as they were for the previous
        // model.
        switch (heroModel.rank) {
            case "hero_normal":
                heroRankPlate.color = normalColor;
                heroRankText.color = normalColor;
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank." + "hero_normal");
                break;
            case "hero_rare":
                heroRankPlate.color = rareColor;
                heroRankText.color = rareColor;
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank." + "hero_rare");
                break;
            case "hero_heroic":
                heroRankPlate.color = heroicColor;
                heroRankText.color = heroicColor;
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank." + "hero_heroic");
                break;
            case "hero_legendary":
                heroRankPlate.color = legendaryColor;
                heroRankText.color = legendaryColor;
                heroRankText.text = LanguageManager.Instance.GetTextValue("Hero.Rank." + "hero_legendary");
                break;
        }

        // skinID is padded to three digits, so skinID 7 loads thumb_007_01.
        heroThumbnail.sprite = AssetBundleManager.Instance.GetPreviewIcon("thumb_" + heroModel.skinID.ToString("D3") + "_01");

        if (shouldUpdateButtons) {
            RefreshButton();
        }

        RefreshArrowStatus();        
    }

    /// <summary>
    /// Picks the button state in priority order: the selected hero first, then owned, then
    /// BuyTypeKey 0 (not available), then 3 (real-money purchase), then skins, then other heroes.
    /// The alert badge follows isNew in every case.
    /// </summary>
    public void RefreshButton() {
        alert.gameObject.SetActive(referencedHero.isNew);

        if (ServerNetworkManager.Instance.SelectedHero == referencedHero) {
            selectedButton.gameObject.SetActive(true);
            selectButton.gameObject.SetActive(false);
            notAvailButton.gameObject.SetActive(false);
            purchaseButton.gameObject.SetActive(false);
            selectedButtonText.text = LanguageManager.Instance.GetTextValue("UI." + "Selected");
        }
        else if (referencedHero.isPossessed) {
            selectedButton.gameObject.SetActive(false);
            selectButton.gameObject.SetActive(true);
            notAvailButton.gameObject.SetActive(false);
            purchaseButton.gameObject.SetActive(false);
        }
        else if (referencedHero.BuyTypeKey == 0) {
            selectedButton.gameObject.SetActive(false);
            selectButton.gameObject.SetActive(false);
            notAvailButton.gameObject.SetActive(true);
            purchaseButton.gameObject.SetActive(false);
            notavailButtonText.text = LanguageManager.Instance.GetTextValue("UI.Not_avail");
        }
        else if (referencedHero.BuyTypeKey == 3) {
            selectedButton.gameObject.SetActive(false);
            selectButton.gameObject.SetActive(false);
            notAvailButton.gameObject.SetActive(false);
            purchaseButton.gameObject.SetActive(true);
            discountMark.gameObject.SetActive(true);
            discountText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Button.Buy_hero_by_rmb_discount"), referencedHero.InitialLimitedEditionCount);

            // The price comes from the coin bundle tied to this hero ID. If no bundle matches, an
            // error is logged and the button keeps its old label.
            CoinBundleModel target = ServerNetworkManager.Instance.CoinBundleList.Find(c => c.heroID == referencedHero.heroID);
            if (target == null) {
                OutLog.LogError("Hero purchase config is missing.");
            } else {
                float locPrice = 0;
                // A numeric price is shown after a currency sign in the current culture's N
                // format, so 12.5 becomes 12.50. Any other text is shown as is.
                if (float.TryParse(target.priceInRealMoney, out locPrice)) {
                    purchaseButtonText.text = "￥" + string.Format("{0:N}", locPrice);
                } else {
                    purchaseButtonText.text = target.priceInRealMoney;
                }
            }            
        }
        else if (referencedHero.HeroIsSkin) {
            selectedButton.gameObject.SetActive(false);
            selectButton.gameObject.SetActive(false);
            notAvailButton.gameObject.SetActive(false);
            purchaseButton.gameObject.SetActive(false);
            if (!rootHero.isPossessed) {
                notAvailButton.gameObject.SetActive(true);
                notavailButtonText.text = LanguageManager.Instance.GetTextValue("UI.Prehero");
            } else if (referencedHero.BuyTypeKey == 1) {
                selectedButton.gameObject.SetActive(true);
                selectedButtonText.text = referencedHero.BuyTypeValue;
            } else if (referencedHero.BuyTypeKey == 2) {
                purchaseButton.gameObject.SetActive(true);
                discountMark.gameObject.SetActive(false);
                purchaseButtonText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Shop.Coin"), referencedHero.BuyTypeValue);
            }
        }
        else {
            selectedButton.gameObject.SetActive(false);
            selectButton.gameObject.SetActive(false);
            notAvailButton.gameObject.SetActive(false);
            purchaseButton.gameObject.SetActive(false);

            // For a hero that is neither selected nor owned, key 1 shows BuyTypeValue on the
            // selected button and key 2 shows a coin price.
            if (referencedHero.BuyTypeKey == 1) {
                selectedButton.gameObject.SetActive(true);
                selectedButtonText.text = referencedHero.BuyTypeValue;
            }
            else if (referencedHero.BuyTypeKey == 2) {
                purchaseButton.gameObject.SetActive(true);
                purchaseButtonText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Shop.Coin"), referencedHero.BuyTypeValue);
            }
        }
    }

    /// <summary>
    /// Asks the server which skins of the root hero the player owns, showing the loading canvas
    /// meanwhile, then rewrites isPossessed on every skin slot. Slot 0, the root hero, is left
    /// alone.
    /// </summary>
    private void RefreshHeroSkinsStatus(Action _callback) {
        UIManager.Instance.ShowCanvas("Loading Canvas");

        WebRequestManager.Instance.RequestHeroSkins(rootHero.heroID, (JsonData result) => {
            List<string> possessedHeroIconNameList = new List<string>();

            // Only array entries with a non-empty name field count, and those names are matched
            // against each skin's heroID.
            if (result != null && result.IsArray) {
                OutLog.LogNormal("====>>Hero Skins:" + result.ToJson());
                foreach (IDictionary entry in result) {
                    if (entry.Contains("name")) {
                        string heroIconName = entry["name"].ToString();
                        if (!string.IsNullOrEmpty(heroIconName)) {
                            possessedHeroIconNameList.Add(heroIconName);
                        }

                    }
                }
            }

            for (int i = 1; i < allHeros.Length; ++i) {
                if (!string.IsNullOrEmpty(possessedHeroIconNameList.Find(s => s == allHeros[i].heroID))) {
                    allHeros[i].isPossessed = true;
                } else {
                    allHeros[i].isPossessed = false;
                }
            }
            // The callback runs before the loading canvas is hidden, so the first skin is drawn
            // with the new ownership state.
            if (_callback != null) {
                _callback();
            }
            UIManager.Instance.HideCanvas("Loading Canvas");

        }, (string error) => {

            // On error every skin is treated as not owned. The callback still runs, so a toggle is
            // turned on and the card is drawn before the error alert shows.
            for (int i = 1; i < allHeros.Length; ++i) {
                allHeros[i].isPossessed = false;
            }
            if (_callback != null) {
                _callback();
            }
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error, null, null);
        });
    }


    /// <summary>
    /// Hides the left arrow on the first slot and the right arrow on the last, and shows both in
    /// between. With one slot nothing is changed.
    /// </summary>
    private void RefreshArrowStatus() {
        if (allHeros.Length <= 1) {
            return;
        }

        if (currentSkinIndex == 0) {
            leftArrowGroup.alpha = 0;
            rightArrowGroup.alpha = 1;
        } else if (currentSkinIndex == allHeros.Length - 1) {
            rightArrowGroup.alpha = 0;
            leftArrowGroup.alpha = 1;
        } else {
            leftArrowGroup.alpha = 1;
            rightArrowGroup.alpha = 1;
        }
    }

    #region Button Events
    public void OnSelectButton() {
        // Selection itself is handled by the inventory popup found in the scene.
        FindObjectOfType<UIPopupInventory>().OnSelectButton(referencedHero);
    }

    public void OnClickPurchaseButton() {
        // BuyTypeKey 3 buys through the coin bundle that matches this hero ID. Skins check the
        // player's coins and then ask for confirmation before PurchaseAction.
        if (referencedHero.BuyTypeKey == 3) {
            CoinBundleModel target = ServerNetworkManager.Instance.CoinBundleList.Find(c => c.heroID == referencedHero.heroID);
            if (target == null) {
                OutLog.LogError("Purchase hero data is missing.");
                return;
            }

            FindObjectOfType<OutgameController>().PurchaseItem(target.id, false);
        } else if (referencedHero.HeroIsSkin) {
            // For a coin price, BuyTypeValue is parsed as an integer and compared with the
            // player's coins. Too few coins show a notice instead of the confirmation.
            if (referencedHero.BuyTypeKey == 2 && ServerNetworkManager.Instance.Coin < int.Parse(referencedHero.BuyTypeValue)) {
                FindObjectOfType<OutgameController>().NoticeShortOfCoin();
                return;
            }

            UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.Cost_Gold"), referencedHero.BuyTypeValue), PurchaseAction, () => { });
        }
    }

    /// <summary>
    /// Sends the skin purchase under the root hero's ID. On success the skin is marked owned, its
    /// buttons are redrawn, the player is told, and the inventory is reloaded, after which the main
    /// view refreshes. On failure the loading canvas is removed and the error is shown.
    /// </summary>
    private void PurchaseAction() {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        WebRequestManager.Instance.RequestBuyHeroSkin(rootHero.heroID, referencedHero.heroID, () => {
            referencedHero.isPossessed = true;
            RefreshButton();
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(LanguageManager.Instance.GetTextValue("UI.Message.ObtainNewHero") + " " + heroNameText.text, null, null);
            ServerNetworkManager.Instance.GetInventory(FindObjectOfType<UIViewOutgameMain>().Refresh, null);
        }, (string error) => {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error, null, null);
        });
    }

    public void OnClickLeftArrow() {
        SwitchSkin(true);
    }

    public void OnClickRightArrow() {
        SwitchSkin(false);
    }

    private void CheckTutorial() {
        // A stored step of 0 means the skin tutorial has not been passed. The first forward skin
        // step saves 1 and closes the tutorial dialog, so later steps skip this.
        int currentTutorialStep = PlayerPrefs.GetInt("TutorialHeroSkin", 0);
        if (currentTutorialStep == 0) {
            PlayerPrefs.SetInt("TutorialHeroSkin", 1);

            FindObjectOfType<OutgameController>().CloseTutorialDialong();
        }
    }
    #endregion
}

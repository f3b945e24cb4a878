/*
 * Drives the inventory popup with a hero tab and a box tab. OpenWithValues opens the popup and
 * builds one UIHeroWidget per non-skin hero the first time. Refresh then orders the hero list,
 * gives each widget its model and slot index, and updates the box count, the box button layout and
 * the alert dots. PointHero shows a hero in the detail item and moves the pointer under that
 * hero's widget. Opening a single box goes to OutgameController; opening several goes to
 * ServerNetworkManager, and the results open the multi-box rewards popup.
 */
using DG.Tweening;
using LitJson;
using SmartLocalization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupInventory : UIPopup
{
    [SerializeField]
    private UITab uiTab;
    [SerializeField]
    private RectTransform listParentTransform;
    [SerializeField]
    private ListItemHero listItemHero;
    [SerializeField]
    private RectTransform boxContent;
    [SerializeField]
    private RectTransform multiBoxesOpenButton;
    [SerializeField]
    private RectTransform heroPointer;
    [SerializeField]
    private Text boxCountText;
    [SerializeField]
    private Text multiBoxesButtonText;
    [SerializeField]
    private Text oneBoxButtonText;
    [SerializeField]
    private Transform alertForHeroTab;
    [SerializeField]
    private Transform alertForBoxTab;
    [SerializeField]
    private Transform alertForBoxButton;
    [SerializeField]
    private ScrollRect heroesRect;
    [SerializeField]
    private UIPopupMultiBoxesRewards popupMultiBoxesRewards;

    /// <summary>
    /// Widgets keyed by heroID, with no entries for skin heroes. The field is null until
    /// InitHeroList runs, so Refresh and PointHero need the list built first.
    /// </summary>
    private Dictionary<string, UIHeroWidget> allHeroWidgets;

    public int tabID { get; set; }

    /// <summary>
    /// Opening needs a tab index, so the parameterless entry only logs a warning and never opens
    /// the popup.
    /// </summary>
    public override void Open()
    {
        Debug.LogWarning("UIPopupAlert shouldn't be open without parameters");
    }

    public void OpenWithValues(int _tabID)
    {
        tabID = _tabID;

        base.Open();

        // Vertical scrolling stays off while the popup opens; OnOpen resets the list to the top
        // and turns scrolling back on.
        heroesRect.vertical = false;

        uiTab.OnTabButton(tabID);

        // Widgets are created only while the list parent has no children, so later opens reuse
        // them and Refresh only updates their contents.
        if (listParentTransform.childCount == 0)
        {
            InitHeroList();
        }
        Refresh();

        HeroModel selectedHero = null;
        // If the hero-skin tutorial flag is unset (0) and the hero tab is requested, the pointer
        // goes to hero_001_soldier. Otherwise it follows the selected hero; a selected skin is
        // pointed at through its root hero's widget, with the skin ID passed along.
        int skinTag = PlayerPrefs.GetInt("TutorialHeroSkin", 0);
        if (tabID == 0 && skinTag == 0)
        {
            selectedHero = ServerNetworkManager.Instance.HeroList.Find(h => h.heroID == "hero_001_soldier");
            PointHero(selectedHero);
        }
        else 
        {
            if (ServerNetworkManager.Instance.SelectedHero.HeroIsSkin)
            {
                selectedHero = ServerNetworkManager.Instance.GetRootHeroModel(ServerNetworkManager.Instance.SelectedHero.heroID);
                PointHero(selectedHero, ServerNetworkManager.Instance.SelectedHero.heroID);
            }
            else
            {
                selectedHero = ServerNetworkManager.Instance.SelectedHero;
                PointHero(selectedHero);
            }
        }
    }

    protected override void OnOpen()
    {
        heroesRect.verticalNormalizedPosition = 1;
        heroesRect.vertical = true;
        // At tutorial step 5 the open-box arrow is shown. Otherwise the hero-skin tutorial dialog
        // starts at step 200, but only while its flag is still 0 and the hero tab is open.
        if (ServerNetworkManager.Instance.inTutorial && ServerNetworkManager.Instance.LocalTutorialStep == 5)
        {
            FindObjectOfType<UIPopupTutorial>().SetOpenBoxArrow();
        }
        else
        {
            int skinTag = PlayerPrefs.GetInt("TutorialHeroSkin", 0);
            if (skinTag == 0 && tabID == 0)
            {
                FindObjectOfType<OutgameController>().OpenTutorialDialongWithStep(200);
            }
        }
    }

    public override void Close()
    {
        base.Close();

        heroesRect.horizontalNormalizedPosition = 1;

        FindObjectOfType<UIViewOutgameMain>().Refresh();
    }

    public override void Refresh()
    {
        // Each chained OrderBy re-sorts the whole list, and LINQ sorting is stable, so the last
        // key wins. The result puts possessed heroes first, then sorts by rank (other ranks 3,
        // heroic 2, rare 1, normal 0), then by ArrangeNum descending. Example: an unowned heroic
        // hero comes after an owned normal one.
        List<HeroModel> orderedList = ServerNetworkManager.Instance.HeroList.OrderByDescending(n => n.ArrangeNum).OrderByDescending(n =>
        {
            if (n.rank == "hero_normal")
                return 0;
            if (n.rank == "hero_rare")
                return 1;
            if (n.rank == "hero_heroic")
                return 2;
            return 3;
        }).OrderBy(n =>
        {
            return !n.isPossessed;
        }).ToList();

        // index counts only heroes that have a widget, so slot indices stay contiguous (0, 1, 2…)
        // even when skins are skipped.
        int index = 0;
        for (int i = 0; i < orderedList.Count; i++)
        {
            HeroModel tempHero = orderedList[i];
            if (tempHero.HeroIsSkin)
                continue;
            if (allHeroWidgets.ContainsKey(tempHero.heroID))
            {
                allHeroWidgets[tempHero.heroID].UpdateWithHeroModel(tempHero, index);
                index++;
            }
        }

        //Box count.
        string boxText = LanguageManager.Instance.GetTextValue("UI.LeftBox");
        boxCountText.text = string.Format(boxText, ServerNetworkManager.Instance.Box);
        AdjustBoxContent();
        RefreshAlertInfo();
    }

    private void RefreshAlertInfo()
    {
        // The hero tab dot shows if any hero is still marked new. The box tab and box button dots
        // show whenever at least one box is left.
        alertForHeroTab.gameObject.SetActive(false);
        foreach (HeroModel model in ServerNetworkManager.Instance.HeroList)
        {
            if (model.isNew == true)
            {
                alertForHeroTab.gameObject.SetActive(true);
                break;
            }
        }

        if (ServerNetworkManager.Instance.Box > 0)
        {
            alertForBoxTab.gameObject.SetActive(true);
            alertForBoxButton.gameObject.SetActive(true);
        }
        else
        {
            alertForBoxTab.gameObject.SetActive(false);
            alertForBoxButton.gameObject.SetActive(false);
        }
    }

    public void OnSelectButton(HeroModel selectedHero)
    {
        // Once the selection goes through, the hero no longer counts as new, so the alert dots,
        // the main view's character info and the detail item's button are refreshed.
        FindObjectOfType<OutgameController>().SelectHero(selectedHero, () =>
        {
            selectedHero.isNew = false;
            RefreshAlertInfo();
            FindObjectOfType<UIViewOutgameMain>().RefreshCharacterInfo();
            listItemHero.RefreshButton();
        });
    }

    private void InitHeroList()
    {
        allHeroWidgets = new Dictionary<string, UIHeroWidget>();

        List<HeroModel> orderedList = ServerNetworkManager.Instance.HeroList.OrderByDescending(n => n.ArrangeNum).OrderByDescending(n =>
        {
            if (n.rank == "hero_normal")
                return 0;
            if (n.rank == "hero_rare")
                return 1;
            if (n.rank == "hero_heroic")
                return 2;
            return 3;
        }).OrderBy(n =>
        {
            return !n.isPossessed;
        }).ToList();

        foreach (HeroModel tempHero in orderedList)
        {
            if (tempHero.HeroIsSkin)
                continue;
            // Each widget gets PointHero as its callback and is added in sorted order under the
            // list parent; a duplicate heroID would make Dictionary.Add throw.
            var heroWidget = new UIHeroWidget(listParentTransform.transform, PointHero);
            allHeroWidgets.Add(tempHero.heroID, heroWidget);
        }
    }

    public void PointHero(HeroModel _model, string _skin = "")
    {
        listItemHero.ShowRootHero(_model, true, _skin);

        UIHeroWidget heroWidget = null;
        // The detail item always updates, but the pointer moves only when the hero has a widget; a
        // skin or unknown ID leaves the pointer where it was.
        if (allHeroWidgets.ContainsKey(_model.heroID))
            heroWidget = allHeroWidgets[_model.heroID];
        if (heroWidget != null)
        {
            // Reparenting, then zeroing the position and setting unit scale, centers the pointer
            // on the widget wherever it sat before.
            heroPointer.SetParent(heroWidget.propObj.transform);
            heroPointer.localPosition = Vector3.zero;
            heroPointer.localScale = Vector3.one;
            heroPointer.hasChanged = true;
        }
    }

    private void AdjustBoxContent()
    {
        // Example: 0 boxes gives the one-box layout with a go-to-shop label, and 1 box gives the
        // same layout with an open-1 label. 25 boxes give the multi layout, with the second button
        // capped at 10.
        if (ServerNetworkManager.Instance.Box > 1)
            SwitchToMultiBoxes();
        else
            SwitchToOneBox();
    }

    private void SwitchToOneBox()
    {
        if (ServerNetworkManager.Instance.Box == 0)
            oneBoxButtonText.text = LanguageManager.Instance.GetTextValue("UI.Box.gotoshop");
        else
            oneBoxButtonText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Box.Open10"), 1);
        // Both tweens take 0.5 s, and the one-box layout grows the box to 300×300 at y 100. The
        // tutorial arrow is placed only when the move finishes, so it points at the final
        // position.
        boxContent.DOSizeDelta(Vector2.one * 300f, 0.5f);
        boxContent.DOLocalMoveY(100f, 0.5f).OnComplete(delegate ()
        {
            if (ServerNetworkManager.Instance.inTutorial && ServerNetworkManager.Instance.LocalTutorialStep == 5)
            {
                FindObjectOfType<UIPopupTutorial>().SetOpenBoxArrow();
            }
        });
        multiBoxesOpenButton.gameObject.SetActive(false);
    }

    private void SwitchToMultiBoxes()
    {
        oneBoxButtonText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Box.Open10"), 1);
        // Caps the batch at 10: 7 boxes read open 7, and 15 read open 10.
        int multiCount = ServerNetworkManager.Instance.Box > 10 ? 10 : ServerNetworkManager.Instance.Box;
        multiBoxesButtonText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Box.Open10"), multiCount);
        boxContent.DOSizeDelta(Vector2.one * 200f, 0.5f);
        boxContent.DOLocalMoveY(160f, 0.5f);
        multiBoxesOpenButton.gameObject.SetActive(true);
    }

    public void OnBoxOpenButton()
    {
        FindObjectOfType<OutgameController>().NormalBoxOpen();
    }

    public void OnClickButtonOpenMultiBoxes()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        // Each array element is serialized back to JSON with LitJson and parsed by JsonUtility
        // into an OpenBoxModel. Refresh then shows the new counts before the rewards popup opens
        // with the list. A non-array result only hides the loading canvas.
        ServerNetworkManager.Instance.OpenMultiBoxes(delegate (JsonData result)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            if (result.IsArray)
            {
                List<OpenBoxModel> listResult = new List<OpenBoxModel>();
                foreach (var temp in result)
                {
                    OpenBoxModel model = JsonUtility.FromJson<OpenBoxModel>(LitJson.JsonMapper.ToJson(temp));
                    if (model != null)
                    {
                        listResult.Add(model);
                    }
                }
                Refresh();
                popupMultiBoxesRewards.OpenWithValue(listResult);
            }
        }, delegate (string error)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }
}

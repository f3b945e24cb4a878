/*
 * Moves a tutorial highlight between screen targets. It is a MonoBehaviour shown and hidden by
 * toggling its GameObject, not a UIPopup. SetArrow picks an arrow rect for a step number, moves it
 * to the matching reference rect's position and makes it the mask's arrow; the guide symbol is
 * then parented under that arrow so it follows it. OpenTutorialDialog uses the step stored in
 * ServerNetworkManager, while OpenWithValue takes the step from the caller.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopupTutorial : MonoBehaviour {

    [SerializeField]
    private GuideHighlightMask mask = null;

    [SerializeField]
    private RectTransform inventoryRef = null;
    [SerializeField]
    private RectTransform openBoxRef = null;
    [SerializeField]
    private RectTransform useHeroRef = null;
    [SerializeField]
    private RectTransform battleSelectRef = null;
    [SerializeField]
    private RectTransform modeSelectRef = null;

    [SerializeField]
    private RectTransform heroSkinArrowRef = null;

    [SerializeField]
    private RectTransform inventoryRect = null;
    [SerializeField]
    private RectTransform openBoxRect = null;
    [SerializeField]
    private RectTransform useHeroRect = null;
    [SerializeField]
    private RectTransform battleSelectRect = null;
    [SerializeField]
    private RectTransform modeSelectRect = null;

    [SerializeField]
    private RectTransform heroSkinArrowRect = null;

    [SerializeField]
    private RectTransform guideSymbol = null;

    public void OpenTutorialDialog()
    {
        this.Open();
        this.SetArrow(ServerNetworkManager.Instance.LocalTutorialStep);
    }

    public void OpenWithValue(int _step)
    {
        this.Open();
        this.SetArrow(_step);
    }

    public void Open()
    {
        this.gameObject.SetActive(true);
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    public void SetArrow(int _step)
    {
        // Steps 4, 6, 100, 101 and 200 each pair one arrow rect with one reference rect. Step 5
        // opens inventory tab 1 instead of moving an arrow.
        if (_step == 4)
        {
            this.mask.arrow = inventoryRect;
            this.mask.arrow.position = inventoryRef.position;
        }
        else if (_step == 5)
        {
            FindObjectOfType<UIViewOutgameMain>().OpenInventoryWithTabID(1);
        }
        else if (_step == 6)
        {
            this.mask.arrow = useHeroRect;
            this.mask.arrow.position = useHeroRef.position;
        }
        else if (_step == 100)
        {
            this.mask.arrow = battleSelectRect;
            this.mask.arrow.position = battleSelectRef.position;
        }
        else if (_step == 101)
        {
            this.mask.arrow = modeSelectRect;
            this.mask.arrow.position = modeSelectRef.position;
        }
        else if (_step == 200)
        {
            this.mask.arrow = heroSkinArrowRect;
            this.mask.arrow.position = heroSkinArrowRef.position;
        }

        // For step 5, or a step with no branch, mask.arrow keeps its previous target and the
        // symbol is attached there again.
        guideSymbol.transform.SetParent(this.mask.arrow.transform);
        // The symbol sits 45 units below the arrow's pivot, in the arrow's local space.
        guideSymbol.transform.localPosition = new Vector3(0f, -45f, 0f);
    }
    
    /// <summary>
    /// Works like a SetArrow step, but for the open-box target, which has no step number.
    /// </summary>
    public void SetOpenBoxArrow()
    {
        this.mask.arrow = openBoxRect;
        this.mask.arrow.position = openBoxRef.position;
        
        guideSymbol.transform.SetParent(this.mask.arrow.transform);
        guideSymbol.transform.localPosition = new Vector3(0f, -45f, 0f);
    }

}

/*
 * Wraps one hero slot prefab, loaded from Resources, in a plain class that keeps references to its
 * portrait, marks and button. The owner builds it once with a parent and a click callback. It then
 * calls UpdateWithHeroModel to bind a hero, set the portrait and move the slot to the given
 * position, and clicks hand the bound hero back through the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHeroWidget
{
    public GameObject propObj;

    private RectTransform rectTransform;
    private Image portrait;
    private Transform markNew;
    private Transform markCoin;
    private Button btn;

    private HeroModel heroModel;
    private System.Action<HeroModel, string> callback;

    private Color invalidColor = new Color(0.4f, 0.4f, 0.4f, 1f);

    public UIHeroWidget(Transform _parent, System.Action<HeroModel, string> _callback)
    {
        callback = _callback;

        propObj = Object.Instantiate(Resources.Load("UI/UIHeroWidget")) as GameObject;
        propObj.transform.SetParent(_parent);
        // Scale is reset after parenting because SetParent keeps the world transform, which could
        // leave the slot scaled by its parent.
        propObj.transform.localScale = Vector3.one;

        rectTransform = propObj.GetComponent<RectTransform>();
        portrait = propObj.transform.Find("Icon").GetComponent<Image>();
        markNew = propObj.transform.Find("MarkNew");
        markCoin = propObj.transform.Find("MarkCoin");
        btn = propObj.GetComponent<Button>();

        btn.onClick.AddListener(OnClickBtn);

        SetMarkNewStatus(false);
        SetMarkCoinStatus(false);
    }

    public void UpdateWithHeroModel(HeroModel _model, int _index)
    {
        heroModel = _model;
        propObj.name = string.Format("HeroWidget_{0}", _index);

        UpdateProp();
        rectTransform.SetSiblingIndex(_index);        
    }

    private void UpdateProp()
    {
        // A skinID of 7 gives the sprite key "thumb_007_01", since D3 pads the number to three
        // digits.
        portrait.sprite = AssetBundleManager.Instance.GetPortraitIcon("thumb_" + heroModel.skinID.ToString("D3") + "_01");
        // A hero the player does not possess is tinted grey, not hidden.
        portrait.color = heroModel.isPossessed ? Color.white : invalidColor;
    }

    public void SetStatus(bool _isVisible)
    {
        propObj.SetActive(_isVisible);        
    }

    public void SetMarkNewStatus(bool _isVisible)
    {
        markNew.gameObject.SetActive(_isVisible);
    }

    public void SetMarkCoinStatus(bool _isVisible)
    {
        markCoin.gameObject.SetActive(_isVisible);
    }

    public void OnClickBtn()
    {
        if (callback != null)
        {
            callback(heroModel, string.Empty);
        }
    }
}

/*
 * Wraps one instance of the UI/UIPropWidget resource prefab. The constructor creates it under a
 * parent, caches its Icon image and its MarkNew and MarkCoin children, and hides both marks.
 * UpdateProp looks up a hero by ID and shows its skin thumbnail.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPropWIdget
{
    private GameObject propObj;
    private Image portrait;
    private Transform markNew;
    private Transform markCoin;

    public UIPropWIdget(Transform _parent)
    {
        propObj = GameObject.Instantiate(Resources.Load("UI/UIPropWidget")) as GameObject;
        propObj.transform.SetParent(_parent);
        // SetParent keeps the world transform by default, so the scale is reset to one afterwards.
        propObj.transform.localScale = Vector3.one;

        portrait = propObj.transform.Find("Icon").GetComponent<Image>();
        markNew = propObj.transform.Find("MarkNew");
        markCoin = propObj.transform.Find("MarkCoin");

        this.SetMarkNewStatus(false);
        this.SetMarkCoinStatus(false);
    }

    public void UpdateProp(string _icon)
    {
        var heroInstance = ServerNetworkManager.Instance.HeroList.Find(s => s.heroID == _icon);
        if (heroInstance == null)
        {
            Debug.LogError("Cannot find hero model:" + _icon);
            return;
        }

        // The skin id is zero-padded to three digits, so skin 7 loads "thumb_007_01".
        portrait.sprite = AssetBundleManager.Instance.GetPortraitIcon("thumb_" + heroInstance.skinID.ToString("D3") + "_01");
    }
    
    public void SetStatus(bool _isVisible)
    {
        propObj.SetActive(_isVisible);
    }

    public void SetMarkNewStatus(bool _isVisible)
    {
        this.markNew.gameObject.SetActive(_isVisible);
    }

    public void SetMarkCoinStatus(bool _isVisible)
    {
        this.markCoin.gameObject.SetActive(_isVisible);
    }

}

/*
 * Drives one recycled row of the notice list. Init finds the title and background by name and
 * wires the click to the notice popup. UpdateItemData shows the notice title for dataIndex, or
 * hides the row when there is no notice, and then repaints the highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ListItemNotice : DynamicScrollViewItem
{
	UIPopupNotice uiPopupNotice;
	Text labelTitle;
	Text labelTime;
	Image statusSymbol;
	Image redDot;
	Image background;
	Button btn;

	/// <summary>
	/// Background colours are given as 0 to 255 channel values, divided down to Unity's 0 to 1
	/// range.
	/// </summary>
	Color normalColor = new Color(68f / 255f, 76f / 255f, 92f / 255f); 
	Color selectColor = new Color(76f / 255f, 158f / 255f, 191f / 255f); 


	public ListItemNotice(DynamicScrollView _scrollView, string _path, int _index) : base(_scrollView, _path, _index)
	{}


	public override void Init()
	{
		if(uiPopupNotice == null){
			uiPopupNotice = GameObject.FindObjectOfType<UIPopupNotice>();
		}

		labelTitle = itemObj.transform.Find("Title").GetComponent<Text>();

		background = itemObj.transform.Find("Background").GetComponent<Image>();
		btn = itemObj.transform.Find("Background").GetComponent<Button>();
		btn.onClick.AddListener(OnClickItem);

	}

	public void OnClickItem(){
		uiPopupNotice.OpenNotice(dataIndex);
	}

	public override void UpdateItemData()
	{
		var notice = ServerNetworkManager.Instance.GetNoticeByIndex(dataIndex);
		if(notice == null){
			if(itemObj.activeSelf){
				itemObj.SetActive(false);
			}
			return;
		}
		labelTitle.text = notice.title;

		// Recycled rows can change dataIndex, so the highlight is recomputed on each update.
		SeleteItem ();

	}	

	/// <summary>
	/// Highlights the row whose dataIndex equals the popup's selectIndex; every other row gets the
	/// normal colour.
	/// </summary>
	public override void SeleteItem(){
		if (uiPopupNotice.selectIndex == dataIndex) {
			background.color = selectColor;
		} else {
			background.color = normalColor;
		}
	}


	private string CalcTimeSpan(double _span){
		if(_span <= 300 ){
			return SmartLocalization.LanguageManager.Instance.GetTextValue("UI.TimeSpan.Tips1");
		}else if(_span <= 3600){
			return Math.Round((_span / 60), 0).ToString() + SmartLocalization.LanguageManager.Instance.GetTextValue("UI.TimeSpan.Tips2");
		}else if(_span <= 86400){
			return Math.Round((_span / 3600), 0).ToString() + SmartLocalization.LanguageManager.Instance.GetTextValue("UI.TimeSpan.Tips3");
		}else{
			return Math.Round((_span / 86400), 0).ToString() + SmartLocalization.LanguageManager.Instance.GetTextValue("UI.TimeSpan.Tips4");
		}

	}

}

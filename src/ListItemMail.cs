/*
 * Drives one recycled row of the mail list. Init finds the row's child objects by name and wires
 * its click to the mail popup. UpdateItemData then uses the row's dataIndex to show that mail's
 * title, age, read icon and red dot, and hides the row when there is no mail at that index.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class ListItemMail : DynamicScrollViewItem
{
	UIPopupMail uiPopupMail;
	Text labelTitle;
	Text labelTime;
	Image statusSymbol;
	Image redDot;
	Button btn;

	public ListItemMail(DynamicScrollView _scrollView, string _path, int _index) : base(_scrollView, _path, _index)
	{}


	public override void Init()
	{
		if(uiPopupMail == null){
			uiPopupMail = GameObject.FindObjectOfType<UIPopupMail>();
		}

		labelTitle = itemObj.transform.Find("Title").GetComponent<Text>();
		labelTime = itemObj.transform.Find("Time").GetComponent<Text>();
		redDot = itemObj.transform.Find("RedDot").GetComponent<Image>();
		statusSymbol = itemObj.transform.Find("Thumbnail").GetComponent<Image>();

		btn = itemObj.transform.Find("Background").GetComponent<Button>();
		btn.onClick.AddListener(OnClickItem);

	}

	public void OnClickItem(){
		uiPopupMail.OpenMailViewer(dataIndex);
	}

	public override void UpdateItemData()
	{
		var mail = ServerNetworkManager.Instance.GetSpecificMailByIndex(dataIndex);
		if(mail == null){
			if(itemObj.activeSelf){
				itemObj.SetActive(false);
			}
			return;
		}
		labelTitle.text = mail.title;

		// gmtCreated is parsed with Convert.ToDateTime and compared with local time.
		var span = DateTime.Now - Convert.ToDateTime(mail.gmtCreated);
		labelTime.text = CalcTimeSpan(span.TotalSeconds);

		if (mail.status == 0) {
			statusSymbol.sprite = uiPopupMail.spMailUnread;
		} else {
			statusSymbol.sprite = uiPopupMail.spMailRead;
		}

		redDot.gameObject.SetActive(false);
		// The dot shows for unread mail, or for mail with attachments whose status is not 2. For
		// example, status 1 with two attachments shows it, while status 2 with attachments does
		// not.
		if(mail.status == 0 || (mail.attachments != null && mail.attachments.Count > 0 && mail.status != 2 )){
			redDot.gameObject.SetActive(true);
		}

	}					

	/// <summary>
	/// Turns seconds into text: up to 300 gives a fixed phrase, then minutes, hours and days.
	/// Math.Round rounds halves to even, so 1000 seconds gives 17 minutes and 9000 seconds (2.5
	/// hours) gives 2.
	/// </summary>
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

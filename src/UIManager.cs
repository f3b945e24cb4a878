using System;
using UnityEngine;
using SmartLocalization;

/// <summary>
/// Shows and hides canvases by GameObject name ("Loading Canvas", "Fade Canvas", "Pause Menu Canvas",
/// "Win Lose Canvas"), and shows alerts through the alert pop-up.
/// </summary>
public class UIManager : Singleton<UIManager>
{
    [SerializeField]
    private UIPopupAlert alertPopup;

    // Hidden for an alert that offers only OK.
    [SerializeField]
    private GameObject alertCancelButton;

    private Canvas FindCanvas(string canvasName)
    {
        foreach (Canvas canvas in GetComponentsInChildren<Canvas>(true))
        {
            if (canvas.name == canvasName) return canvas;
        }
        foreach (Canvas canvas in FindObjectsOfType<Canvas>())
        {
            if (canvas.name == canvasName) return canvas;
        }
        Debug.LogWarning("UIManager: no canvas named " + canvasName);
        return null;
    }

    public void ShowCanvas(string canvasName)
    {
        Canvas canvas = FindCanvas(canvasName);
        if (canvas != null) canvas.enabled = true;
    }

    public void HideCanvas(string canvasName)
    {
        Canvas canvas = FindCanvas(canvasName);
        if (canvas != null) canvas.enabled = false;
    }

    public bool IsCanvasShowing(string canvasName)
    {
        Canvas canvas = FindCanvas(canvasName);
        return canvas != null && canvas.enabled && canvas.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// A cancel action, even an empty one, makes the alert a confirm/cancel dialog.
    /// </summary>
    public void ShowAlert(string text, Action onAccept = null, Action onCancel = null, bool isImportant = false)
    {
        OpenAlert(text, onAccept, onCancel, onCancel != null);
    }

    public void ShowAlertLocalized(string key, Action onAccept = null, Action onCancel = null)
    {
        string text = LanguageManager.Instance.GetTextValue(key);
        ShowAlert(string.IsNullOrEmpty(text) ? key : text, onAccept, onCancel);
    }

    public void ShowAlertWithoutCancel(string text, Action onAccept = null, Action onCancel = null, bool isImportant = false)
    {
        OpenAlert(text, onAccept, onCancel, false);
    }

    private void OpenAlert(string text, Action onAccept, Action onCancel, bool withCancel)
    {
        if (alertCancelButton != null) alertCancelButton.SetActive(withCancel);
        alertPopup.OpenWithValues(text, onAccept, onCancel);
    }
}

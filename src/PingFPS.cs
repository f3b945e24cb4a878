/*
 * Updates a Text label every half second of real time with the localized ping text, colored by
 * Photon ping.
 */
using UnityEngine;
using UnityEngine.UI;

public class PingFPS: MonoBehaviour {
	private const float fpsMeasurePeriod = 0.5f;
	private int m_FpsAccumulator;
	private float m_FpsNextPeriod;
	private int m_CurrentFps;
	private const string display = "{0}fps\n{1}ms";
	private Text m_Text;
	private string pingLocalization = string.Empty;

	void Start() {
		m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
		m_Text = GetComponent<Text>();
		pingLocalization = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Ingame.pingnum");
	}

	void Update() {
		m_FpsAccumulator++;
		// Moving the next deadline forward by a fixed step keeps updates on a steady 0.5 s
		// schedule even when a frame arrives late.
		if (Time.realtimeSinceStartup > m_FpsNextPeriod) {
			m_CurrentFps = (int) (m_FpsAccumulator/fpsMeasurePeriod);
			m_FpsAccumulator = 0;
			m_FpsNextPeriod += fpsMeasurePeriod;
			m_Text.color = GetPingColor(PhotonNetwork.GetPing());
			m_Text.text = string.Format(pingLocalization, PhotonNetwork.GetPing());
		}
	}
	
	/// <summary>
	/// Below 300 ms is green, 300 to 599 ms is yellow, and 600 ms or more is red.
	/// </summary>
	private Color GetPingColor(int _ping){
		if(_ping < 300)
			return Color.green;
		
		if(_ping < 600)
			return Color.yellow;
		
		return Color.red;
	}
}

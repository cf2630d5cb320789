/*
 * Holds the scene's panels and finds itself by object name on first use, caching it in a static
 * field. CloseAllPanels hides every panel except the warning panel, and it hides the lobby's
 * subpanels through the lobby's own CloseAllPanels.
 */
using UnityEngine;

public class GUIManager : MonoBehaviour {

	private static GUIManager singleton = null;

	public GameObject mainPanel;
	public GameObject loadingPanel;
	public GameObject gameSelectionPanel;
	public WarningPanel warningPanel;
	public OnlineLobbyPanel onlineLobbyPanel;
	public GamePanel gamePanel;

	public static GUIManager GetSingleton() {
		if (singleton == null)
			singleton = GameObject.Find ("GUIManager").GetComponent<GUIManager>();
		return singleton;
	}

	public void CloseAllPanels() {
		mainPanel.SetActive (false);
		loadingPanel.SetActive (false);
		gameSelectionPanel.SetActive (false);
		onlineLobbyPanel.CloseAllPanels ();
		onlineLobbyPanel.gameObject.SetActive (false);
		gamePanel.gameObject.SetActive (false);
	}
}

/*
 * Shows the lobby and, while in a room, rebuilds the list of other players every frame, one
 * nickname per line. HandlePlayerButton turns on the response period, shows the waiting panel and
 * sends a request to the player at that index of PhotonNetwork.otherPlayers.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnlineLobbyPanel : MonoBehaviour {

	public MatchRequestPanel matchRequestPanel;
	public GameObject waitingResponsePanel;
	public MatchmakingPanel matchmakingPanel;
	public Text playerListText;

	public void Initialize() {
		CloseAllPanels ();
		gameObject.SetActive (true);
	}

	void Update() {
		if (PhotonNetwork.room == null)
			return;
		playerListText.text = "";
		foreach (PhotonPlayer p in PhotonNetwork.otherPlayers)
			playerListText.text += p.NickName + "\n";
	}

	public void CloseAllPanels() {
		matchRequestPanel.gameObject.SetActive (false);
		waitingResponsePanel.SetActive (false);
		matchmakingPanel.gameObject.SetActive (false);
	}

	public void HandlePlayerButton(int index) {
		PhotonController.GetSingleton ().SetInResponsePeriod (true);
		waitingResponsePanel.SetActive (true);
		PhotonController.GetSingleton ().SendMatchRequest (PhotonNetwork.otherPlayers [index]);
	}
}

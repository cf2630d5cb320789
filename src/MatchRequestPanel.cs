/*
 * Shows an incoming match request and passes the answer to PhotonController. The response period
 * is switched on when the panel opens. A yes opens the matchmaking panel and leaves the period on,
 * while a no ends it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchRequestPanel : MonoBehaviour {

	public Text messageText;

	private PhotonPlayer requesterPlayer;

	public void Initialize(string requesterName, int requesterLevel, PhotonPlayer photonPlayer) {
		requesterPlayer = photonPlayer;
		messageText.text = requesterName + " (level " + requesterLevel + ") wants to play with you";
		PhotonController.GetSingleton ().SetInResponsePeriod (true);
		gameObject.SetActive (true);
	}

	public void HandleAnswerButton(bool answerYes) {
		gameObject.SetActive (false);
		PhotonController.GetSingleton ().AnswerMatchRequest (answerYes, requesterPlayer);
		if (answerYes)
			GUIManager.GetSingleton ().onlineLobbyPanel.matchmakingPanel.Initialize ();
		else
			PhotonController.GetSingleton ().SetInResponsePeriod (false);
	}
}

/*
 * Keeps the local player's data and the match state: a six-slot board, whose turn it is and when
 * that turn began. Start names the Photon player and connects. A local move updates the board,
 * ends the local turn and goes to the opponent through PhotonController. Update times only the
 * opponent's turn, and once it exceeds turnTime it stops the game and reports the timeout.
 */
using UnityEngine;

public class GameController : MonoBehaviour {

	private static GameController singleton = null;

	public Player player;
	public string latestVersion;
	public float turnTime = 30.0f;
	public int[] board = new int[6];
	public bool myTurn;

	private bool inGame;
	private float turnStartTime;

	public static GameController GetSingleton() {
		if (singleton == null)
			singleton = GameObject.Find ("GameController").GetComponent<GameController>();
		return singleton;
	}

	void Start() {
		PhotonNetwork.playerName = player.playerNickname;
		PhotonController.GetSingleton ().ConnectServer ();
	}

	void Update() {
		// inGame is cleared before sending, so the timeout is reported once per game.
		if (inGame && !myTurn && Time.time - turnStartTime > turnTime) {
			inGame = false;
			PhotonController.GetSingleton ().SendOpponentTimeUp ();
		}
	}

	public bool IsUpdated() {
		return Application.version == latestVersion;
	}

	public string GetAndroidStoreLink() {
		return "market://details?id=" + Application.identifier;
	}

	public Player GetPlayer() {
		return player;
	}

	public Player GetPlayerData() {
		return player;
	}

	public void StartGameOnline(bool firstTurn, Player opponent) {
		// A new array of the same length clears the board, for example to six zeros.
		board = new int[board.Length];
		inGame = true;
		GUIManager.GetSingleton ().gamePanel.opponentText.text = opponent.playerNickname + " (level " + opponent.level + ")";
		GUIManager.GetSingleton ().gamePanel.giveUpButton.SetActive (true);
		SetTurn (firstTurn);
	}

	public void SetTurn(bool isMyTurn) {
		myTurn = isMyTurn;
		turnStartTime = Time.time;
		GUIManager.GetSingleton ().gamePanel.passTurnButton.SetActive (isMyTurn);
	}

	public void PlayMove(int cardId, int slotId, bool passTurn = false) {
		// A move made out of turn or outside a game is dropped without any message.
		if (!inGame || !myTurn)
			return;
		if (!passTurn)
			board [slotId] = cardId;
		SetTurn (false);
		PhotonController.GetSingleton ().SendTurn (cardId, slotId, passTurn);
	}

	public void PassTurn() {
		PlayMove (0, 0, true);
	}

	public void GiveUp() {
		PhotonController.GetSingleton ().SendGiveUp ();
		EndGame ("You Lost", "You gave up");
	}

	public void OpponentGiveUp(int opponentLevel) {
		EndGame ("You Won", "Your opponent (level " + opponentLevel + ") gave up");
	}

	void EndGame(string title, string message) {
		inGame = false;
		// With onlyOk true only the OK button shows, so the third callback, leaving the room, is
		// the only one that can run.
		GUIManager.GetSingleton ().warningPanel.Enable (title, message, true, null, null, delegate {
			PhotonNetwork.LeaveRoom ();
		});
	}
}

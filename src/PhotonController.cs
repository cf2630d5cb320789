/*
 * Runs online two-player matches over Photon: connecting, a shared room named "Lobby" where
 * players find each other, match requests sent by RPC, a move of both players into a new two-seat
 * room, a swap of player data, and then the relay of turns, give-ups and time-ups. Leaving a room
 * makes Photon call OnConnectedToMaster again, which rejoins the default lobby. Three flags set
 * before each leave tell OnJoinedLobby what to do next. The requester makes up the room name and
 * creates the room. The other player polls the room list until that room appears.
 */
using UnityEngine;
using JsonFx.Json;
using UnityEngine.Events;
using UnityEngine.UI;

public class PhotonController : MonoBehaviour {

	private static PhotonController singleton = null;

	/// <summary>
	/// Game version passed to ConnectUsingSettings; Photon only matches clients that connect with
	/// the same version string.
	/// </summary>
	private const string VERSION = "i.1.0.0";

	private PhotonView photonView;

	/// <summary>
	/// While true, any incoming match request is answered with an "already active" reply. It is
	/// cleared by warning-panel callbacks, by OnMatchmakingTimeout or through SetInResponsePeriod.
	/// </summary>
	private bool inResponsePeriod;

	/// <summary>
	/// Read by OnJoinedLobby and reset there before it acts. If several were set, create is checked
	/// first, then join, then lobby-room.
	/// </summary>
	private bool joinedLobbyToCreateRoom;
	private bool joinedLobbyToJoinRoom;
	private bool joinedLobbyToJoinLobbyRoom;

	/// <summary>
	/// Set by the requester from CreateRoomName, or by the responder from GetJoinRoomRequest.
	/// </summary>
	private string myRoomName;

	/// <summary>
	/// Stays null until the JSON data exchange finishes; GetOpponentLevel returns 0 until then.
	/// </summary>
	private Player opponentPlayer;
	private PhotonPlayer opponentPhotonPlayer;

	public static PhotonController GetSingleton() {
		if (singleton == null)
			singleton = GameObject.Find ("PhotonController").GetComponent<PhotonController>();
		return singleton;
	}

	//====
	// Connection To Photon
	//====
	public void ConnectServer(bool toJoinLobby = false) {
		if (!PhotonNetwork.connected) {
			Debug.Log ("Connect Server");
			// Only takes effect on a fresh connect; when true, OnJoinedLobby goes straight to
			// JoinLobbyRoom instead of the main menu.
			joinedLobbyToJoinLobbyRoom = toJoinLobby;
			PhotonNetwork.sendRate = 15;
			// Seconds Photon keeps the connection alive while the app is in the background.
			PhotonNetwork.BackgroundTimeout = 60.0f;
			PhotonNetwork.ConnectUsingSettings (VERSION);
		}
	}

	void Start() {
		photonView = GetComponent<PhotonView>();
	}

	void Update() {
		PhotonNetwork.GetRoomList ();
	}

	void OnConnectedToMaster() {
		Debug.Log ("MasterConnected");
		PhotonNetwork.JoinLobby (TypedLobby.Default);
	}

	void OnJoinedLobby() {
		Debug.Log ("joined");
		if (joinedLobbyToCreateRoom) { // Lobby can be server in three reasons. Depending on the cause send that player to that place
			Debug.Log ("Joined Lobby To create room");
			joinedLobbyToCreateRoom = false;

			RoomOptions roomOptions = new RoomOptions();
			roomOptions.IsVisible = true;
			roomOptions.MaxPlayers = 2;
			// MaxPlayers 2 keeps any third client out of the match room.
			PhotonNetwork.CreateRoom(myRoomName, roomOptions, PhotonNetwork.lobby);   
		} else if (joinedLobbyToJoinRoom) {
			Debug.Log ("Joined Lobby To Join room");
			joinedLobbyToJoinRoom = false;
			// The 5-second delay gives the requester time to create the room; after that
			// InvokedJoinRoom retries every second.
			Invoke ("InvokedJoinRoom", 5.0f);
		} else if (joinedLobbyToJoinLobbyRoom) {
			joinedLobbyToJoinLobbyRoom = false;
			JoinLobbyRoom ();
		} else {
			// No flag set, so this is a plain connect or a leave with nothing pending, such as the
			// leave in ResponseNotCome.
			GUIManager.GetSingleton ().CloseAllPanels ();
			if (!GameController.GetSingleton().IsUpdated())
				GUIManager.GetSingleton().warningPanel.Enable ("Warning", "There is a new version of the game. Would you like to update ?", false, delegate {
					Application.OpenURL (GameController.GetSingleton().GetAndroidStoreLink());
				}, null, null);
			GUIManager.GetSingleton().mainPanel.SetActive (true);
		}
	}

	void OnJoinedRoom() {
		string roomName = PhotonNetwork.room.Name;
		Debug.Log ("Joined Room: " + roomName);

		// The room name alone tells the matchmaking room apart from a match room.
		if (roomName.Equals ("Lobby")) { // If joined lobby, show available palyers
			GUIManager.GetSingleton().loadingPanel.SetActive (false);
			GUIManager.GetSingleton ().onlineLobbyPanel.Initialize ();
		} else if (PhotonNetwork.room.PlayerCount == 2) {
			GUIManager.GetSingleton().gamePanel.giveUpButton.SetActive (false);
			GUIManager.GetSingleton().gamePanel.passTurnButton.SetActive (false);
			GUIManager.GetSingleton().onlineLobbyPanel.CloseAllPanels ();
			GUIManager.GetSingleton().onlineLobbyPanel.gameObject.SetActive (false);
			GUIManager.GetSingleton().loadingPanel.SetActive (true);
			opponentPhotonPlayer = PhotonNetwork.otherPlayers[0];
		}
	}

	void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		// Arrivals in "Lobby" are ignored; only a newcomer to a match room triggers the handshake.
		if (!PhotonNetwork.room.Name.Equals ("Lobby")) {
			GUIManager.GetSingleton().gamePanel.giveUpButton.SetActive (false);
			GUIManager.GetSingleton().gamePanel.passTurnButton.SetActive (false);
			GUIManager.GetSingleton().onlineLobbyPanel.CloseAllPanels ();
			GUIManager.GetSingleton().onlineLobbyPanel.gameObject.SetActive (false);
			GUIManager.GetSingleton().loadingPanel.SetActive (true);
			opponentPhotonPlayer = newPlayer;
			// Creator starts the chain: SendPlayerData, GetOpponentData on the joiner,
			// GetResponseOpponentData back here, SendStartGame, then GetStartGame on the joiner.
			SendPlayerData ();
		}
	}

	//===
	// HANDLE WHEN CANT QUEUE FOR A MATCH DUE TO ERROR
	//===

	void OnPhotonCreateRoomFailed() {
		GUIManager.GetSingleton().loadingPanel.SetActive (false);
		GUIManager.GetSingleton().warningPanel.Enable ("Error", "You can't join online game right now. Please try again later", true, null, null, null);
	}

	void OnPhotonJoinRoomFailed() {
		GUIManager.GetSingleton().CloseAllPanels ();
		GUIManager.GetSingleton().gameSelectionPanel.SetActive (true);
		GUIManager.GetSingleton().warningPanel.Enable ("Error", "You can't join online game right now. Please try again later", true, null, null, null);
	}

	//===
	// Handle when cant connect to Photon
	//===
	void OnFailedToConnectPhoton(DisconnectCause error) {
		GUIManager.GetSingleton().loadingPanel.SetActive (false);
		GUIManager.GetSingleton().mainPanel.SetActive (true);
		GUIManager.GetSingleton().warningPanel.Enable ("Error", "There is a connection problem. Connect to internet and open the application again or play only in offline mode", true, null, null, null);
	}
	void OnDisconnectedFromPhoton() {
		GUIManager.GetSingleton().CloseAllPanels ();
		GUIManager.GetSingleton().mainPanel.SetActive (true);
		GUIManager.GetSingleton().warningPanel.Enable ("Error", "There is a connection problem. Connect to internet and open the application again or play only in offline mode", true, null, null, null);
	}

	public void HandleOnlineGameButton() {
		if (!PhotonNetwork.connected)
			ConnectServer (true);
		else
			JoinLobbyRoom ();
	}

	//===
	// Join lobby, so players can see each other and realize who is online
	//===
	public void JoinLobbyRoom() {
		GUIManager.GetSingleton().loadingPanel.SetActive (true);
		RoomOptions roomOptions = new RoomOptions();
		roomOptions.IsVisible = true;
		// JoinOrCreateRoom lets the first player create "Lobby" and every later one join it.
		// MaxPlayers is not set here.
		PhotonNetwork.JoinOrCreateRoom("Lobby", roomOptions, PhotonNetwork.lobby);  
	}

	public void SendMatchRequest(PhotonPlayer requestee) {
		// Sends the local PhotonPlayer as well, so the receiver can aim its reply RPC at this
		// client.
		photonView.RPC ("GetMatchRequest", requestee, GameController.GetSingleton().GetPlayer().playerNickname, GameController.GetSingleton().GetPlayerData().level, PhotonNetwork.player);
	}

	[PunRPC]
	public void GetMatchRequest(string requesterName, int requesterLevel, PhotonPlayer photonPlayer) {
		if (inResponsePeriod)
			SendAlreadyActiveResponse (photonPlayer);
		else
			GUIManager.GetSingleton().onlineLobbyPanel.matchRequestPanel.Initialize (requesterName, requesterLevel, photonPlayer);
	}

	public void SendAlreadyActiveResponse(PhotonPlayer photonPlayer) {
		// Replies with the Photon nickname, not the game nickname used in match requests.
		photonView.RPC ("GetAlreadyActiveRespone", photonPlayer, PhotonNetwork.player.NickName);
	}

	[PunRPC]
	public void GetAlreadyActiveRespone(string responderName) {
		GUIManager.GetSingleton().onlineLobbyPanel.Initialize ();
		GUIManager.GetSingleton().onlineLobbyPanel.waitingResponsePanel.gameObject.SetActive (false);
		GUIManager.GetSingleton().warningPanel.Enable ("Already Active", responderName + " has an active request from another player. Try again in few seconds", true, null, null, delegate {
			inResponsePeriod = false;
		});
	}

	public void AnswerMatchRequest(bool answerYes, PhotonPlayer requesterPlayer) {
		photonView.RPC ("GetRequestAnswer", requesterPlayer, answerYes, PhotonNetwork.player);
	}

	[PunRPC]
	public void GetRequestAnswer(bool answerYes, PhotonPlayer opponentPlayer) {
		GUIManager.GetSingleton().onlineLobbyPanel.waitingResponsePanel.gameObject.SetActive (false);
		if (answerYes) {
			// The flag must be set before LeaveRoom. The rejoin then reaches OnJoinedLobby, which
			// creates the room under this name. The name is sent first so the opponent can start
			// looking for it.
			myRoomName = CreateRoomName ();
			joinedLobbyToCreateRoom = true;
			GUIManager.GetSingleton().onlineLobbyPanel.matchmakingPanel.Initialize ();
			SendJoinRoomRequest (opponentPlayer, myRoomName);
			PhotonNetwork.LeaveRoom ();
		} else {
			GUIManager.GetSingleton().onlineLobbyPanel.Initialize ();
			GUIManager.GetSingleton().warningPanel.Enable ("Match Response", "Match request rejected", true, null, null, delegate {
				inResponsePeriod = false;
			});
		}
	}

	public void SendJoinRoomRequest(PhotonPlayer photonPlayer, string roomName) {
		photonView.RPC ("GetJoinRoomRequest", photonPlayer, roomName);
	}

	[PunRPC]
	public void GetJoinRoomRequest(string roomName) {
		// Sets the same flag pair the requester uses, but for joining. After LeaveRoom,
		// OnJoinedLobby schedules InvokedJoinRoom.
		myRoomName = roomName;
		joinedLobbyToJoinRoom = true;
		PhotonNetwork.LeaveRoom ();
	}

	public void SendPlayerData() {
		// 10-second timeout, cancelled in GetResponseOpponentData when the joiner answers.
		Invoke ("ResponseNotCome", 10.0f);
		photonView.RPC ("GetOpponentData", opponentPhotonPlayer, JsonWriter.Serialize(GameController.GetSingleton().GetPlayerData()));
	}
	[PunRPC]
	public void GetOpponentData(string opponentData) {
		// The joiner's own 10-second timeout, cancelled in GetStartGame; if the creator never
		// confirms, ResponseNotCome fires.
		Invoke ("ResponseNotCome", 10.0f);
		opponentPlayer = JsonReader.Deserialize<Player> (opponentData);
		photonView.RPC ("GetResponseOpponentData", opponentPhotonPlayer, JsonWriter.Serialize(GameController.GetSingleton().GetPlayerData()));
	}
	[PunRPC]
	public void GetResponseOpponentData(string opponentData) {
		CancelInvoke ("ResponseNotCome");
		opponentPlayer = JsonReader.Deserialize<Player> (opponentData);
		// Creator starts first, with true, and then tells the joiner to start with false.
		SendStartGame ();
	}

	public void SendStartGame() {
		GameController.GetSingleton().StartGameOnline (true, opponentPlayer);
		GUIManager.GetSingleton().gamePanel.gameObject.SetActive (true);
		GUIManager.GetSingleton().loadingPanel.SetActive (false);
		photonView.RPC ("GetStartGame", opponentPhotonPlayer);
	}

	[PunRPC]
	public void GetStartGame() {
		CancelInvoke ("ResponseNotCome");
		GameController.GetSingleton().StartGameOnline (false, opponentPlayer);
		GUIManager.GetSingleton().gamePanel.gameObject.SetActive (true);
		GUIManager.GetSingleton().loadingPanel.SetActive (false);
	}

	public void SendTurn(int cardId, int slotId, bool passTurn = false) {
		photonView.RPC ("GetOpponentTurn", opponentPhotonPlayer, cardId, slotId, passTurn);
	}

	[PunRPC]
	public void GetOpponentTurn(int cardId, int slotId, bool passTurn) {
		BotController.GetSingleton ().PlayOpponentMove (cardId, slotId, passTurn);
	}

	public void SendGiveUp() {
		photonView.RPC ("GetGiveUp", opponentPhotonPlayer);
	}
	[PunRPC]
	public void GetGiveUp() {
		// Cancels the timer set in SendOpponentTimeUp, so a give-up that arrives in time is
		// counted only once.
		CancelInvoke ("ResponseNotComeForTimeUp");
		GameController.GetSingleton().OpponentGiveUp(opponentPlayer.level);
	}

	public void SendOpponentTimeUp() {
		// If no GetGiveUp arrives within 10 seconds, ResponseNotComeForTimeUp awards the win as if
		// the opponent gave up.
		Invoke ("ResponseNotComeForTimeUp", 10.0f);
		photonView.RPC ("GetTimeUp", opponentPhotonPlayer);
	}
	public void ResponseNotComeForTimeUp() {
		GameController.GetSingleton().OpponentGiveUp(opponentPlayer.level);
	}
	[PunRPC]
	public void GetTimeUp() {
		GameController.GetSingleton().GiveUp();
	}

	public void ResponseNotCome() {
		GUIManager.GetSingleton().CloseAllPanels ();
		GUIManager.GetSingleton().loadingPanel.SetActive (true);
		GUIManager.GetSingleton().warningPanel.Enable ("Warning", "Your opponent disconnected", true, null, null, null);
		// Leaving with no flag set lands in OnJoinedLobby's default branch, which returns to the
		// main panel.
		PhotonNetwork.LeaveRoom ();
	}

	public void InvokedJoinRoom() {
		// Scans Photon's cached room list for the exact name; the room may not be listed yet right
		// after the creator makes it.
		for (int i = 0; i < PhotonNetwork.GetRoomList ().Length; i++)
			if (PhotonNetwork.GetRoomList () [i].Name.Equals (myRoomName)) {
				PhotonNetwork.JoinRoom (myRoomName);
				return;
			}
		// Polling goes on until the room is found or OnMatchmakingTimeout cancels it.
		Invoke ("InvokedJoinRoom", 1.0f); // IF CANT JOIN , TRY AGAIN
	}

	public void SetInResponsePeriod(bool enable) {
		inResponsePeriod = enable;
	}

	//===
	// Other
	//====
	public string CreateRoomName() { // CREATES NEW RANDOM ROOM NAME
		string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVXYZ0123456789";
		string result = "";
		// Random.Range with int bounds excludes the maximum, so each of the 10 indexes stays
		// inside the string.
		for (int i = 0; i < 10; i++)
			result += chars [Random.Range (0, chars.Length)];
		return result;
	}
	/// <summary>
	/// Drops both pending room flags, returns to "Lobby", reopens requests and stops the join
	/// polling.
	/// </summary>
	public void OnMatchmakingTimeout() {
		Debug.Log ("Matchmaking timeout");
		joinedLobbyToJoinRoom = false;
		joinedLobbyToCreateRoom = false;
		JoinLobbyRoom ();
		inResponsePeriod = false;
		CancelInvoke ("InvokedJoinRoom");
	}
	public int GetOpponentLevel() {
		if (opponentPlayer != null)
			return opponentPlayer.level;
		return 0;
	}
}

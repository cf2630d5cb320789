/*
 * xUnit tests that load several scenes side by side, each in its own load context, and drive them
 * frame by frame with Run. Cloud state is static and shared by every scene, so the constructor
 * empties the rooms and restores reachability before each test. Assertions read private fields
 * through reflection and read the warning panel's text through dynamic access.
 */
using System;
using System.Reflection;
using Xunit;
using static Scene;

public class JobTests {
	public JobTests() {
		Cloud.rooms.Clear();
		Cloud.reachable = true;
	}

	/// <summary>
	/// Reads a non-public instance field by name; the dynamic result can be used directly as a bool
	/// or a string.
	/// </summary>
	static dynamic Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

	static string Warning(dynamic p) => p.gui.warningPanel.titleText.text + ": " + p.gui.warningPanel.messageText.text;

	static void Answer(dynamic p, bool yes) => p.gui.onlineLobbyPanel.matchRequestPanel.HandleAnswerButton(yes);

	/// <summary>
	/// Ann's first five frames run while the cloud is unreachable. A null answer leaves the request
	/// pending. The closing 80 frames let eight seconds pass on each scene's clock, at 0.1 seconds
	/// per frame.
	/// </summary>
	static (dynamic, dynamic) Request(bool? answer = null) { // Ann starts offline; both go online, Bob picks Ann
		dynamic a = Load("Ann", 3), b = Load("Bob", 5);
		Cloud.reachable = false;
		Run(5, a);
		Cloud.reachable = true;
		a.photonController.HandleOnlineGameButton();
		Run(5, b);
		b.photonController.HandleOnlineGameButton();
		Run(5, a, b);
		b.gui.onlineLobbyPanel.HandlePlayerButton(0);
		Run(5, a, b);
		if (answer != null)
			Answer(a, answer.Value);
		Run(80, a, b);
		return (a, b);
	}

	[Fact]
	public void StartConnectsOffersTheUpdateOrShowsTheConnectionError() {
		var output = new System.IO.StringWriter();
		Console.SetOut(output);
		// Ann's latestVersion "2.0" differs from the Application.version "1.0" that Scene sets, so
		// IsUpdated is false for her; Bob's default "1.0" matches.
		dynamic a = Load("Ann", 1, "2.0"), b = Load("Bob");
		Run(5, a);
		Assert.True(a.gui.mainPanel.activeSelf && !a.gui.loadingPanel.activeSelf);
		Assert.StartsWith("Warning: There is a new version", Warning(a));
		a.gui.warningPanel.HandleButton(0);
		// The stub's OpenURL writes to the console, so GetAndroidStoreLink's result ends up in the
		// captured output.
		Assert.Contains("market://details?id=com.cardgame", output.ToString());
		// Each connected player's PhotonView now disconnects on its next Update.
		Cloud.reachable = false;
		Run(5, a, b);
		foreach (dynamic p in new[] { a, b })
			Assert.True(Warning(p).StartsWith("Error: There is a connection problem") && p.gui.mainPanel.activeSelf);
	}

	[Fact]
	public void LobbyListsPlayersAndRequestIsAnsweredAlreadyActiveOrNo() {
		var (a, b) = Request();
		// Each player lists only the other one: Ann's list holds Bob and Bob's list holds Ann.
		Assert.Equal("Bob\nAnn\n", a.gui.onlineLobbyPanel.playerListText.text + b.gui.onlineLobbyPanel.playerListText.text);
		Assert.StartsWith("Bob (level 5)", a.gui.onlineLobbyPanel.matchRequestPanel.messageText.text);
		Assert.True(Field(a.photonController, "inResponsePeriod"));
		Answer(a, false);
		Run(5, a, b);
		Assert.EndsWith("Match request rejected", Warning(b));
		b.gui.warningPanel.HandleButton(2);
		Assert.False(Field(a.photonController, "inResponsePeriod") || Field(b.photonController, "inResponsePeriod"));
		// Both buttons run before any frame, so each player turns on its own response period
		// before the other's request reaches it.
		b.gui.onlineLobbyPanel.HandlePlayerButton(0);
		a.gui.onlineLobbyPanel.HandlePlayerButton(0);
		Run(5, a, b);
		Assert.StartsWith("Already Active", Warning(a));
		a.gui.warningPanel.HandleButton(2);
		Assert.False(Field(a.photonController, "inResponsePeriod"));
	}

	[Fact]
	public void AcceptedRequestStartsTheGameAndTurnsAlternate() {
		var (a, b) = Request(true);
		Assert.True(a.gui.gamePanel.gameObject.activeSelf && b.gui.gamePanel.gameObject.activeSelf);
		Assert.Equal(5, a.photonController.GetOpponentLevel());
		// The expected board shows that Bob had the first turn. Ann's 7 in slot 2 is dropped by
		// PlayMove, Bob's 4 lands in slot 1, and Ann's later pass leaves the board as it is and
		// hands the turn back to Bob.
		a.gameController.PlayMove(7, 2);
		b.gameController.PlayMove(4, 1);
		Run(5, a, b);
		a.gameController.PassTurn();
		Run(5, a, b);
		Assert.Equal(new[] { 0, 4, 0, 0, 0, 0 }, b.gameController.board);
		Assert.Equal(a.gameController.board, b.gameController.board);
		Assert.True(b.gameController.myTurn && !a.gameController.myTurn);
	}

	[Fact]
	public void MissingStartBringsOpponentDisconnected() {
		var (a, b) = Request();
		// No request has been accepted yet, so no opponent level is known.
		Assert.Equal(0, a.photonController.GetOpponentLevel());
		Answer(a, true);
		// Frames run until a room other than the lobby holds both players, at most 100 times.
		// After that only Bob runs, for 110 frames or 11 seconds, while Ann's scene is frozen.
		for (int i = 0; i < 100 && !Cloud.rooms.Exists(r => r.PlayerCount == 2 && r.Name != "Lobby"); i++)
			Run(1, a, b);
		Run(110, b);
		Assert.EndsWith("Your opponent disconnected", Warning(b));
	}

	[Fact]
	public void GiveUpOrIdleTurnLoses() {
		var (a, b) = Request(true);
		a.gameController.GiveUp();
		Run(5, a, b);
		Assert.True(Warning(a).StartsWith("You Lost") && Warning(b).StartsWith("You Won"));
		a.gui.warningPanel.HandleButton(2);
		var (c, d) = Request(true); // Bob's turn runs out, Bob answering or not
		var (e, f) = Request(true);
		// Running a alongside c and d keeps its finished game closed. 380 frames are 38 seconds,
		// past the 30-second turnTime, so Ann's side times out Bob's turn. e runs 410 frames alone
		// while f stays frozen.
		Run(380, a, c, d);
		Run(410, e);
		Assert.True(!a.gui.gamePanel.gameObject.activeSelf && Warning(c).StartsWith("You Won") && Warning(d).StartsWith("You Lost") && Warning(e).StartsWith("You Won"));
	}

	[Fact]
	public void MatchmakingTimeoutGoesBackToTheLobby() {
		var (a, b) = Request();
		// Two seconds is 20 frames on the stub clock, well within the 100 frames that follow.
		a.gui.onlineLobbyPanel.matchmakingPanel.matchmakingTime = 2f;
		Answer(a, true);
		Run(100, a, b);
		Assert.Equal("Ann", Cloud.rooms.Find(r => r.Name == "Lobby").players[0].NickName);
		Assert.Equal(1, Cloud.rooms.Find(r => r.Name != "Lobby").PlayerCount);
		Assert.False(Field(a.photonController, "inResponsePeriod"));
	}

	[Fact]
	public void TakenRoomNameOrFullRoomShowsAnError() {
		var (a, b) = Request();
		// Ann's own room name is taken just after this call, so creating it fails. The "full" room
		// has MaxPlayers 1 and one player, so JoinRoom's check 1 >= 1 fails for Bob.
		a.photonController.GetRequestAnswer(true, new PhotonPlayer());
		Cloud.rooms.Add(new Room { Name = Field(a.photonController, "myRoomName") });
		Cloud.rooms.Add(new Room { Name = "full", MaxPlayers = 1, players = { new PhotonPlayer() } });
		b.photonController.GetJoinRoomRequest("full");
		Run(60, a, b);
		Assert.Equal(Warning(a), Warning(b));
		Assert.StartsWith("Error: You can't join", Warning(b));
		Assert.True(b.gui.gameSelectionPanel.activeSelf);
	}

	[Fact]
	public void DraggedCardStartsHiddenShowsItsSpriteAndFollowsTheTouch() {
		dynamic a = Load("Ann"), card = a.card;
		Run(1, a);
		Assert.False(card.gameObject.activeSelf);
		// The Sprite must come from the card's own assembly, because the UnityEngine.Sprite seen
		// by this test is a different type.
		dynamic sprite = Activator.CreateInstance(((object)card).GetType().Assembly.GetType("UnityEngine.Sprite"));
		card.Initialize(sprite);
		card.gameObject.SetActive(true);
		// Replaces the touch list with one touch at (4, 2); the next frame is expected to move the
		// card's rect to x 4.
		a.Touch(4, 2);
		Run(1, a);
		Assert.Same(sprite, card.cardImage.sprite);
		Assert.Equal(4f, card.rect.position.x);
	}
}

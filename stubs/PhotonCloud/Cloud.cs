// Stand-in for the Photon Cloud, shared by every player in the process.
using System.Collections.Generic;

public class PhotonPlayer {
	public string NickName;
	public List<object[]> inbox = new();
}

public class RoomInfo {
	public string Name;
	public int MaxPlayers;
	public List<PhotonPlayer> players = new();
	public int PlayerCount => players.Count;
}

public class Room : RoomInfo {}

public static class Cloud {
	public static bool reachable = true;
	public static List<Room> rooms = new();
}

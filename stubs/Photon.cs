// Stand-in for Photon PUN's client, over the PhotonCloud stand-in.
using System.Linq;
using UnityEngine;

public class PunRPC : System.Attribute {}

public enum DisconnectCause { ExceptionOnConnect }

public class TypedLobby { public static TypedLobby Default; }

public class RoomOptions { public bool IsVisible; public int MaxPlayers; }

public static class PhotonNetwork {
	public static bool connected;
	public static int sendRate;
	public static float BackgroundTimeout;
	public static string playerName;
	public static PhotonPlayer player = new PhotonPlayer();
	public static Room room;
	public static TypedLobby lobby;
	public static PhotonPlayer[] otherPlayers => room.players.Where(p => p != player).ToArray();

	internal static void Send(PhotonPlayer target, string methodName, params object[] args) => target.inbox.Add(new object[] { methodName, args });

	public static void ConnectUsingSettings(string version) {
		player.NickName = playerName;
		connected = Cloud.reachable;
		if (connected)
			Send(player, "OnConnectedToMaster");
		else
			Send(player, "OnFailedToConnectPhoton", DisconnectCause.ExceptionOnConnect);
	}

	public static void JoinLobby(TypedLobby typedLobby) => Send(player, "OnJoinedLobby");

	/// <summary>
	/// GetRoomList here lists every room and ignores IsVisible, whereas Photon leaves invisible
	/// rooms out.
	/// </summary>
	public static RoomInfo[] GetRoomList() => Cloud.rooms.ToArray();

	static Room Find(string roomName) => Cloud.rooms.FirstOrDefault(r => r.Name == roomName);

	public static void CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		if (Find(roomName) != null)
			Send(player, "OnPhotonCreateRoomFailed");
		else
			JoinOrCreateRoom(roomName, roomOptions, typedLobby);
	}

	public static void JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		if (Find(roomName) == null)
			Cloud.rooms.Add(new Room { Name = roomName, MaxPlayers = roomOptions.MaxPlayers });
		JoinRoom(roomName);
	}

	public static void JoinRoom(string roomName) {
		Room r = Find(roomName);
		if (r == null || r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers) {
			Send(player, "OnPhotonJoinRoomFailed");
			return;
		}
		foreach (PhotonPlayer p in r.players)
			Send(p, "OnPhotonPlayerConnected", player);
		r.players.Add(player);
		room = r;
		Send(player, "OnJoinedRoom");
	}

	public static void LeaveRoom() {
		Leave();
		Send(player, "OnConnectedToMaster");
	}

	internal static void Leave() {
		room?.players.Remove(player);
		if (room?.PlayerCount == 0)
			Cloud.rooms.Remove(room);
		room = null;
	}
}

// Also runs, each frame, the messages that came before it.
public class PhotonView : MonoBehaviour {
	object[][] due = { };

	/// <summary>
	/// This stub queues the call for the target and later runs the named method on every active
	/// behaviour, ignoring PunRPC; Photon runs only PunRPC methods on the view's own object.
	/// </summary>
	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] args) => PhotonNetwork.Send(targetPlayer, methodName, args);

	void Update() {
		if (PhotonNetwork.connected && !Cloud.reachable) {
			PhotonNetwork.connected = false;
			PhotonNetwork.Leave();
			PhotonNetwork.Send(PhotonNetwork.player, "OnDisconnectedFromPhoton");
		}
		foreach (object[] m in due)
			foreach (MonoBehaviour b in FindObjectsOfType<MonoBehaviour>())
				b.Call((string)m[0], (object[])m[1]);
		due = PhotonNetwork.player.inbox.ToArray();
		PhotonNetwork.player.inbox.Clear();
	}
}

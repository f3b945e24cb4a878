// Stand-in for Photon PUN classic and ExitGames.Client.Photon.Hashtable: one process holds the rooms. It connects
// (or goes offline), matches JoinRandomRoom against the rooms by lobby and the SQL filter on their lobby properties,
// creates and joins rooms, keeps room and player custom properties with their change callbacks, instantiates
// registered prefabs with view ids, owner and instantiation data set before Awake, dispatches [PunRPC] methods to
// their targets and sends the callbacks to every object holding a component of SendMonoMessageTargetType (the game
// sets PunBehaviour), as PUN does. It holds only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
	/// <summary>A Dictionary whose indexer answers null for a missing key, as Photon's does.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object v; return TryGetValue(key, out v) ? v : null; }
			set { base[key] = value; }
		}
		public void Merge(Hashtable other) { foreach (KeyValuePair<object, object> kv in other) this[kv.Key] = kv.Value; }
	}
}

public enum PhotonTargets { All, Others, MasterClient, OthersBuffered }
public enum LobbyType : byte { Default = 0, SqlLobby = 2 }
public enum MatchmakingMode : byte { FillRoom = 0 }
public enum ClientState { PeerCreated, Joined, ConnectingToMasterserver, Disconnecting, ConnectedToMaster }
public enum GizmoType { WireSphere, Sphere, WireCube, Cube }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class TypedLobby
{
	public string Name;
	public LobbyType Type;
	public TypedLobby() { Name = ""; }
	public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
}

public class RoomOptions
{
	public bool IsVisible = true, IsOpen = true;
	public byte MaxPlayers;
	public Hashtable CustomRoomProperties = new Hashtable();
	public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class PhotonPlayer
{
	static int nextId = 1;
	public readonly int ID;
	public readonly bool IsLocal;
	public string NickName = "";
	public object TagObject;
	public Hashtable CustomProperties { get; private set; }
	public PhotonPlayer(bool isLocal, int id, string name) { IsLocal = isLocal; ID = id; NickName = name; CustomProperties = new Hashtable(); }
	internal PhotonPlayer(bool isLocal) : this(isLocal, nextId++, "") { }
	/// <summary>
	/// The expected and webForward arguments are ignored here. In Photon, expected properties make
	/// the update conditional, and the server rejects it when the current values differ.
	/// </summary>
	public void SetCustomProperties(Hashtable props, Hashtable expected = null, bool webForward = false)
	{
		if (props == null) return;
		CustomProperties.Merge(props);
		PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", new object[] { this, props });
	}
	public override string ToString() { return "#" + ID + " '" + NickName + "'"; }
}

public class Room
{
	public string Name;
	public bool IsOpen = true, IsVisible = true;
	public byte MaxPlayers;
	internal TypedLobby lobby;
	internal string[] lobbyProperties;
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	public Hashtable CustomProperties { get; private set; }
	internal Room(string name, RoomOptions options, TypedLobby lobby)
	{
		Name = name;
		this.lobby = lobby ?? new TypedLobby();
		CustomProperties = new Hashtable();
		if (options == null) return;
		CustomProperties.Merge(options.CustomRoomProperties ?? new Hashtable());
		lobbyProperties = options.CustomRoomPropertiesForLobby;
		MaxPlayers = options.MaxPlayers;
		IsOpen = options.IsOpen;
		IsVisible = options.IsVisible;
	}
	public int PlayerCount { get { return players.Count; } }
	/// <summary>
	/// As with the player's properties, expected and webForward are ignored, so every update
	/// applies at once. In Photon, a mismatch with the expected values leaves the room's properties
	/// unchanged.
	/// </summary>
	public void SetCustomProperties(Hashtable props, Hashtable expected = null, bool webForward = false)
	{
		if (props == null) return;
		CustomProperties.Merge(props);
		PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", props);
	}

	/// <summary>Matches a lobby SQL filter of "Cn = value" terms joined by AND against the lobby properties.</summary>
	internal bool Matches(string sql)
	{
		if (string.IsNullOrEmpty(sql)) return true;
		foreach (string term in Regex.Split(sql, @"\s+AND\s+", RegexOptions.IgnoreCase))
		{
			// This stub understands only "key = value" terms joined by AND; any other term fails
			// the match. Photon's SQL lobby filter also accepts comparisons such as < and >, and
			// OR.
			Match m = Regex.Match(term.Trim(), @"^(\w+)\s*=\s*'?([^']*)'?$");
			if (!m.Success) return false;
			string key = m.Groups[1].Value;
			if (lobbyProperties == null || !lobbyProperties.Contains(key) || CustomProperties[key] == null
				|| CustomProperties[key].ToString() != m.Groups[2].Value) return false;
		}
		return true;
	}
}

public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly double timestamp;
	public PhotonMessageInfo(PhotonPlayer player, double timestamp) { sender = player; this.timestamp = timestamp; }
}

public class ServerSettings
{
	public enum HostingOption { SelfHosted, BestRegion }
	public HostingOption HostType = HostingOption.BestRegion;
	public string ServerAddress = "";
	public int ServerPort = 5055;
}

public class NetworkingPeer
{
	public int MaximumTransferUnit = 1200;
	public bool IsModifiedLib;
	public CloudRegionCode CloudRegion = CloudRegionCode.none;
}

public static class PhotonNetwork
{
	/// <summary>Rooms open in this process.</summary>
	public static readonly List<Room> rooms = new List<Room>();
	static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	// Views a player instantiates are numbered actor * 1000 + n, as PUN numbers them; scene objects it instantiates get
	// ids from 101 up; views built into a scene keep the ids the scene gives them (below 100).
	static int lastViewId, lastSceneViewId;
	static bool offline;
	public static readonly ServerSettings PhotonServerSettings = new ServerSettings();
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
	public static Type SendMonoMessageTargetType = typeof(MonoBehaviour);
	public static int MaxResendsBeforeDisconnect = 5;
	public static float BackgroundTimeout = 60;
	/// <summary>
	/// This stub always reports 0 resent reliable commands. Photon reports how many reliable
	/// commands it has had to resend.
	/// </summary>
	public static int ResentReliableCommands { get { return 0; } }
	public static bool isMessageQueueRunning = true;
	public static string gameVersion;
	/// <summary>The round-trip time the stand-in reports (a setting; one process has none).</summary>
	public static int ping;
	public static ClientState connectionStateDetailed { get; private set; } = ClientState.PeerCreated;
	public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true);
	public static PhotonPlayer masterClient { get { return room == null ? (offline ? player : null) : room.players.FirstOrDefault(); } }
	public static Room room { get; private set; }
	public static bool connected { get { return offline || connectionStateDetailed == ClientState.ConnectedToMaster || connectionStateDetailed == ClientState.Joined; } }
	public static bool inRoom { get { return room != null; } }
	public static bool isMasterClient { get { return masterClient == player; } }
	public static PhotonPlayer[] playerList { get { return room == null ? new PhotonPlayer[0] : room.players.ToArray(); } }
	public static int countOfPlayers { get { return rooms.Sum(r => r.PlayerCount) + (connected && room == null ? 1 : 0); } }
	/// <summary>
	/// This stub gives Unity's local Time.time. Photon's time is the server's clock, shared by
	/// every client in the room.
	/// </summary>
	public static double time { get { return UnityEngine.Time.time; } }
	public static int GetPing() { return ping; }

	public static bool offlineMode
	{
		get { return offline; }
		set
		{
			if (value == offline) return;
			offline = value;
			if (value) Later(() => { connectionStateDetailed = ClientState.ConnectedToMaster; SendMonoMessage("OnConnectedToMaster", null); });
			else { room = null; connectionStateDetailed = ClientState.PeerCreated; }
		}
	}

	// PUN answers on a later frame; the stand-in sends its callbacks at the end of the next frame.
	static readonly List<Action> later = new List<Action>();
	static PhotonNetwork()
	{
		Engine.onFrame += () => { Action[] due = later.ToArray(); later.Clear(); foreach (Action a in due) a(); };
		Engine.onReset += () =>
		{
			later.Clear(); rooms.Clear(); views.Clear(); room = null; offline = false; lastViewId = 0; lastSceneViewId = 0;
			connectionStateDetailed = ClientState.PeerCreated;
			player.CustomProperties.Clear(); player.TagObject = null;
		};
	}
	static void Later(Action a) { later.Add(a); }

	/// <summary>Sends the callback to every object holding a component of SendMonoMessageTargetType, as PUN does.</summary>
	public static void SendMonoMessage(string method, object arg)
	{
		HashSet<GameObject> targets = new HashSet<GameObject>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(SendMonoMessageTargetType))
			targets.Add(((Component)o).gameObject);
		foreach (GameObject go in targets)
			if (go != null) go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
	}

	public static bool ConnectUsingSettings(string version)
	{
		gameVersion = version;
		connectionStateDetailed = ClientState.ConnectingToMasterserver;
		Later(() => { connectionStateDetailed = ClientState.ConnectedToMaster; SendMonoMessage("OnConnectedToMaster", null); });
		return true;
	}

	public static bool JoinRandomRoom(Hashtable expectedProperties, byte maxPlayers, MatchmakingMode mode, TypedLobby lobby, string sqlLobbyFilter, string[] expectedUsers = null)
	{
		lobby = lobby ?? new TypedLobby();
		// This stub ignores expectedProperties, expectedUsers and the matchmaking mode. Photon
		// also filters rooms by the expected properties. Here a room matches only on lobby name,
		// free slots, MaxPlayers and the SQL filter.
		Room found = rooms.FirstOrDefault(r => r.IsOpen && r.IsVisible && r.lobby.Name == lobby.Name && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers)
			&& (maxPlayers == 0 || r.MaxPlayers == maxPlayers) && r.Matches(lobby.Type == LobbyType.SqlLobby ? sqlLobbyFilter : null));
		Later(() =>
		{
			if (found == null) SendMonoMessage("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
			else Enter(found, false);
		});
		return true;
	}

	public static bool CreateRoom(string name, RoomOptions options, TypedLobby lobby)
	{
		name = name ?? Guid.NewGuid().ToString();
		if (rooms.Any(r => r.Name == name))
		{
			Later(() => SendMonoMessage("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." }));
			return true;
		}
		Room created = new Room(name, options, lobby);
		if (!offline) rooms.Add(created);
		Later(() => Enter(created, true));
		return true;
	}

	static void Enter(Room r, bool created)
	{
		room = r;
		r.players.Add(player);
		connectionStateDetailed = ClientState.Joined;
		if (created) SendMonoMessage("OnCreatedRoom", null);
		SendMonoMessage("OnJoinedRoom", null);
	}

	static void Leave()
	{
		room.players.Remove(player);
		if (room.PlayerCount == 0) rooms.Remove(room);
		room = null;
		views.Clear();
		player.CustomProperties.Clear();
	}

	public static void Disconnect()
	{
		bool wasInRoom = room != null;
		if (wasInRoom) Leave();
		offline = false;
		connectionStateDetailed = ClientState.Disconnecting;
		Later(() =>
		{
			connectionStateDetailed = ClientState.PeerCreated;
			if (wasInRoom) SendMonoMessage("OnLeftRoom", null);
			SendMonoMessage("OnDisconnectedFromPhoton", null);
		});
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
	{
		return Spawn(prefabName, position, rotation, data, player);
	}

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		return isMasterClient ? Spawn(prefabName, position, rotation, data, null) : null;
	}

	static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, PhotonPlayer owner)
	{
		if (!inRoom) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room."); return null; }
		GameObject prefab = Resources.Load<GameObject>(prefabName);
		if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder."); return null; }
		GameObject go = (GameObject)Engine.Clone(prefab, null, position, rotation, g =>
		{
			foreach (PhotonView v in g.GetComponentsInChildren<PhotonView>(true))
			{
				v.viewID = owner == null ? 100 + ++lastSceneViewId : owner.ID * 1000 + ++lastViewId;
				v.ownerPlayer = owner;
				v.instantiationData = data;
				v.isSceneView = owner == null;
				views[v.viewID] = v;
			}
		});
		PhotonMessageInfo info = new PhotonMessageInfo(player, time);
		foreach (UnityEngine.MonoBehaviour b in go.GetComponents<UnityEngine.MonoBehaviour>())
			if (Engine.FindMethod(b.GetType(), "OnPhotonInstantiate") != null) Engine.Call(b, "OnPhotonInstantiate", info);
		return go;
	}

	public static void Destroy(GameObject go)
	{
		if (go == null) return;
		foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true)) views.Remove(v.viewID);
		UnityEngine.Object.Destroy(go);
	}
	public static void Destroy(PhotonView view) { Destroy(view.gameObject); }

	internal static void RPC(PhotonView view, string method, bool runHere, object[] args)
	{
		if (!runHere) return;
		PhotonMessageInfo info = new PhotonMessageInfo(player, time);
		foreach (UnityEngine.MonoBehaviour b in view.GetComponents<UnityEngine.MonoBehaviour>())
			foreach (MethodInfo m in b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (m.Name != method || !m.IsDefined(typeof(PunRPC), true)) continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] call = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) ? args.Concat(new object[] { info }).ToArray() : args;
				if (call.Length != ps.Length) continue;
				try { m.Invoke(b, call); }
				catch (TargetInvocationException e) { Engine.LogException(e.InnerException); }
			}
	}
}

public class PhotonView : UnityEngine.MonoBehaviour
{
	public int viewID;
	internal PhotonPlayer ownerPlayer;
	internal bool isSceneView;
	public object[] instantiationData;
	public PhotonPlayer owner { get { return isSceneView ? PhotonNetwork.masterClient : ownerPlayer ?? PhotonNetwork.player; } }
	public int ownerId { get { return owner == null ? 0 : owner.ID; } }
	public bool isMine { get { return owner == PhotonNetwork.player || PhotonNetwork.offlineMode; } }

	/// <summary>Every player of a room shares this process, so a call reaches its target here or nowhere.</summary>
	public void RPC(string method, PhotonTargets target, params object[] args)
	{
		bool here = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered
			&& (target != PhotonTargets.MasterClient || PhotonNetwork.isMasterClient);
		PhotonNetwork.RPC(this, method, here, args);
	}
	public void RPC(string method, PhotonPlayer target, params object[] args)
	{
		PhotonNetwork.RPC(this, method, target != null && target.IsLocal, args);
	}
}

public class PhotonTransformView : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// The body is empty here, so the speed and turn speed are dropped. Photon's
	/// PhotonTransformView uses these values to extrapolate the transform on remote clients.
	/// </summary>
	public void SetSynchronizedValues(Vector3 speed, float turnSpeed) { }
}

public class PhotonHandler : UnityEngine.MonoBehaviour
{
	public static bool AppQuits;
	public static CloudRegionCode BestRegionCodeInPreferences;
	void OnApplicationQuit() { AppQuits = true; }
}

namespace Photon
{
	public class PunBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
		public virtual void OnConnectedToMaster() { }
		public virtual void OnConnectionFail(DisconnectCause cause) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
		public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
		public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
		public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
		public virtual void OnPhotonMaxCccuReached() { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
	}
}

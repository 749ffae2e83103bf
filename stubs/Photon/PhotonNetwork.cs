// Stand-in for the network client library: PhotonNetwork, the static API the scripts call. Online it talks to the
// relay (stubs/PhotonServer) at serverAddress; what arrives is queued by a reader thread and handled each frame by a
// hidden handler object while isMessageQueueRunning. Callbacks go by name to every active MonoBehaviour.
// offlineMode keeps a local room with no server: this client is actor 1 and master, and everything runs here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using PhotonServer;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    /// <summary>Address of the relay, "host:port"; the start sets it.</summary>
    public static string serverAddress = "127.0.0.1:5055";
    public static bool autoJoinLobby = true;
    public static bool isMessageQueueRunning = true;
    /// <summary>
    /// This stub does not read sendRate, because outgoing data is flushed every frame. PUN sends at
    /// most sendRate packages per second.
    /// </summary>
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    // Settings only: a TCP link on this machine has no app background and no resends to tune.
    public static float BackgroundTimeout = 60f;
    public static int MaxResendsBeforeDisconnect = 5;

    static readonly PhotonPlayer localPlayer = new PhotonPlayer(-1, "", true);
    static readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly Dictionary<(Type, string, bool), MethodInfo[]> methodCache = new Dictionary<(Type, string, bool), MethodInfo[]>();
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static Connection conn;
    static PhotonHandler handler;
    static RoomInfo[] roomList = new RoomInfo[0];
    static string gameVersion;
    static bool offline, inLobby, synced;
    static int masterId, lastViewNumber, lastSceneView;
    static double clockOffset;
    static float serializeTimer, pingTimer;
    internal static bool instantiating;

    public static PhotonPlayer player => localPlayer;
    public static Room room { get; private set; }
    public static PhotonPlayer[] playerList => players.Values.OrderBy(p => p.ID).ToArray();
    public static PhotonPlayer[] otherPlayers => playerList.Where(p => !p.isLocal).ToArray();
    public static bool isMasterClient => room != null && masterId == localPlayer.ID;
    internal static PhotonPlayer masterClient => room == null ? null : FindPlayer(masterId);
    internal static PhotonPlayer FindPlayer(int id) => players.TryGetValue(id, out var p) ? p : null;

    public static string playerName
    {
        get => localPlayer.name;
        set
        {
            localPlayer.name = value;
            if (room != null && !offline) conn?.Send(Op.SetName, value);
        }
    }

    /// <summary>Seconds on the relay's clock (offline: this machine's).</summary>
    public static double time => offline ? clock.Elapsed.TotalSeconds : synced ? clockOffset + clock.Elapsed.TotalSeconds : 0;

    public static bool offlineMode
    {
        get => offline;
        set
        {
            EndIfHostGone();
            if (value == offline) return;
            if (value && conn != null) { Debug.LogError("Can't start offline mode while connected."); return; }
            offline = value;
            LeftRoom();
            if (value) EnsureHandler();
        }
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        EndIfHostGone();
        if (offline) { Debug.LogWarning("ConnectUsingSettings() is not used in offline mode."); return false; }
        if (conn != null)
        {
            // Already connected: from the lobby it is joined again, so OnJoinedLobby and the room list come anew.
            if (inLobby && autoJoinLobby) conn.Send(Op.JoinLobby);
            return false;
        }
        PhotonNetwork.gameVersion = gameVersion;
        EnsureHandler();
        conn = new Connection(serverAddress);
        return true;
    }

    public static void Disconnect()
    {
        if (offline) offline = false;
        else if (conn != null) { conn.Close(); conn = null; }
        else return;
        Dropped();
    }

    public static RoomInfo[] GetRoomList() => roomList;

    /// <summary>
    /// typedLobby is not passed on in this stub. PUN uses it to list the room in that lobby.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) => EnterRoom(Op.CreateRoom, roomName, roomOptions);

    /// <summary>
    /// As with CreateRoom, typedLobby is dropped here.
    /// </summary>
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) => EnterRoom(Op.JoinOrCreate, roomName, roomOptions);

    public static bool JoinRoom(string roomName)
    {
        if (offline) return EnterRoom(Op.JoinRoom, roomName, null);
        if (!Ready("JoinRoom")) return false;
        conn.Send(Op.JoinRoom, roomName, localPlayer.customProperties);
        return true;
    }

    public static bool JoinRandomRoom() => JoinRandomRoom(null, 0);

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (offline) return EnterRoom(Op.JoinRandom, "offline room", null);
        if (!Ready("JoinRandomRoom")) return false;
        conn.Send(Op.JoinRandom, expectedCustomRoomProperties, expectedMaxPlayers, localPlayer.customProperties);
        return true;
    }

    static bool EnterRoom(byte op, string name, RoomOptions options)
    {
        options = options ?? new RoomOptions();
        if (offline)
        {
            EnsureHandler();
            var props = new Hashtable();
            if (options.customRoomProperties != null) Merge(props, options.customRoomProperties);
            room = new Room(name ?? "offline room", props, options.maxPlayers, options.isOpen, options.isVisible);
            players.Clear();
            localPlayer.ID = masterId = 1;
            lastViewNumber = 0;
            players[1] = localPlayer;
            Fire("OnJoinedRoom");
            return true;
        }
        if (!Ready("CreateRoom/JoinRoom")) return false;
        conn.Send(op, name, options.customRoomProperties, options.customRoomPropertiesForLobby, options.maxPlayers,
            options.isOpen, options.isVisible, localPlayer.customProperties);
        return true;
    }

    static bool Ready(string what)
    {
        if (conn != null && synced && room == null) return true;
        Debug.LogError(what + " needs a connection to the server outside a room.");
        return false;
    }

    public static void LoadLevel(string levelName) => Application.LoadLevel(levelName);

    /// <summary>Sends what is waiting now instead of at the end of the frame.</summary>
    public static void SendOutgoingCommands() => conn?.Flush();

    // ---- objects ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        // group is not read in this stub, so the new views get no interest group. PUN puts them in
        // that group.
        if (room == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room."); return null; }
        GameObject go = Spawn(prefabName, position, rotation, localPlayer.ID, null);
        if (go != null && !offline)
            conn?.Send(Op.Instantiate, prefabName, position, rotation, go.GetComponentsInChildren<PhotonView>(true).Select(v => (object)v.viewID).ToArray());
        return go;
    }

    /// <summary>
    /// In this stub, the new object's scripts get no OnPhotonInstantiate call. PUN calls it on each
    /// of them after instantiating.
    /// </summary>
    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner, object[] ids)
    {
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". It is not a registered prefab."); return null; }
        GameObject go;
        instantiating = true;
        try { go = (GameObject)Object.Instantiate(prefab, position, rotation); }
        finally { instantiating = false; }
        PhotonView[] vs = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < vs.Length; i++)
        {
            vs[i].ownerId = owner;
            vs[i].viewID = ids == null ? NextViewId() : i < ids.Length ? (int)ids[i] : 0;
            Register(vs[i]);
        }
        return go;
    }

    static int NextViewId()
    {
        for (;;)
        {
            lastViewNumber = lastViewNumber % 999 + 1;
            int id = localPlayer.ID * 1000 + lastViewNumber;
            if (!(views.TryGetValue(id, out var v) && v)) return id;
        }
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView) Destroy(targetView.gameObject);
    }

    public static void Destroy(GameObject targetGo)
    {
        if (!targetGo) return;
        var view = targetGo.GetComponent<PhotonView>();
        if (view != null && room != null)
        {
            if (!view.isMine && !isMasterClient) { Debug.LogError("Failed to network-remove " + targetGo.name + ": neither owner nor master client."); return; }
            if (!offline) conn?.Send(Op.Destroy, view.viewID);
        }
        Object.Destroy(targetGo);
    }

    public static void DestroyPlayerObjects(PhotonPlayer targetPlayer)
    {
        if (targetPlayer == null || room == null) return;
        if (!targetPlayer.isLocal && !isMasterClient) { Debug.LogError("Only the master client destroys other players' objects."); return; }
        DestroyOwned(targetPlayer.ID);
        if (!offline) conn?.Send(Op.DestroyPlayer, targetPlayer.ID);
    }

    /// <summary>The relay keeps no RPCs (the scripts send none buffered), so there is nothing to remove.</summary>
    public static void RemoveRPCs(PhotonPlayer targetPlayer) { }

    static void DestroyOwned(int actor)
    {
        foreach (var v in LiveViews()) if (v.ownerId == actor) Object.Destroy(v.gameObject);
    }

    internal static void Register(PhotonView view)
    {
        if (view.viewID != 0) views[view.viewID] = view;
    }

    internal static int NextSceneViewId()
    {
        if (!LiveViews().Any(v => v.viewID > 0 && v.viewID < 1000)) lastSceneView = 0;
        return ++lastSceneView;
    }

    static List<PhotonView> LiveViews()
    {
        foreach (var e in views.ToList()) if (!e.Value || e.Value.viewID != e.Key) views.Remove(e.Key);
        return views.Values.ToList();
    }

    static PhotonView FindView(int id)
    {
        if (views.TryGetValue(id, out var v) && v && v.viewID == id) return v;
        v = Object.FindObjectsOfType<PhotonView>().FirstOrDefault(x => x.viewID == id);
        if (v) views[id] = v;
        return v;
    }

    // ---- RPCs and properties ----

    /// <summary>kind: 0 no one else, 1 the others, 3 the player with that actor number.</summary>
    internal static void RPC(PhotonView view, string method, bool here, int kind, int actor, object[] args)
    {
        if (room == null) { Debug.LogError("RPC " + method + " can only be sent in a room."); return; }
        args = args ?? new object[0];
        if (!offline && kind != 0) conn?.Send(Op.Rpc, (byte)kind, actor, view.viewID, method, args);
        if (here) Execute(view, method, args);
    }

    static void Execute(PhotonView view, string method, object[] args)
    {
        bool found = false;
        foreach (var mb in view.GetComponents<UnityEngine.MonoBehaviour>())
            foreach (var mi in Methods(mb.GetType(), method, true))
                if (Fits(mi.GetParameters(), args)) { found = true; Call(mb, mi, args); break; }
        if (!found) Debug.LogError("PhotonView " + view.viewID + " has no [PunRPC] method " + method + " taking these arguments.");
    }

    internal static void SetProps(PhotonPlayer target, Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        var changed = new Hashtable();
        foreach (var e in propertiesToSet) changed[e.Key] = e.Value;
        if (target == null && room == null) return;
        Merge(target != null ? target.customProperties : room.customProperties, changed);
        if (room == null) return;
        if (!offline) conn?.Send(Op.SetProps, target != null ? target.ID : 0, changed);
        if (target == null) Fire("OnPhotonCustomRoomPropertiesChanged", changed);
        else Fire("OnPhotonPlayerPropertiesChanged", (object)new object[] { target, changed });
    }

    internal static void SendRoomFlags()
    {
        if (room != null && !offline) conn?.Send(Op.RoomFlags, room.open, room.visible);
    }

    static void Merge(Hashtable target, Hashtable changes)
    {
        foreach (var e in changes.ToList())
            if (e.Value == null) target.Remove(e.Key); else target[e.Key] = e.Value;
    }

    // ---- callbacks ----

    static void Fire(string method, params object[] args)
    {
        foreach (var mb in Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
        {
            if (!mb) continue;
            foreach (var mi in Methods(mb.GetType(), method, false))
            {
                var ps = mi.GetParameters();
                if (ps.Length == 0) { Call(mb, mi, null); break; }
                if (Fits(ps, args)) { Call(mb, mi, args); break; }
            }
        }
    }

    static MethodInfo[] Methods(Type type, string name, bool rpc)
    {
        if (methodCache.TryGetValue((type, name, rpc), out var found)) return found;
        var list = new List<MethodInfo>();
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (mi.Name == name && (!rpc || mi.IsDefined(typeof(PunRPC), true))) list.Add(mi);
        return methodCache[(type, name, rpc)] = list.ToArray();
    }

    static bool Fits(ParameterInfo[] ps, object[] args)
    {
        if (ps.Length != args.Length) return false;
        for (int i = 0; i < ps.Length; i++)
            if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
        return true;
    }

    static void Call(UnityEngine.MonoBehaviour target, MethodInfo mi, object[] args)
    {
        try { mi.Invoke(target, args); }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
    }

    // ---- the handler's frame ----

    static void EnsureHandler()
    {
        if (handler) return;
        var go = new GameObject("PhotonMono");
        handler = go.AddComponent<PhotonHandler>();
        Object.DontDestroyOnLoad(go);
    }

    // A handler destroyed by the host (EngineHost.Reset) ends that session before a new one starts.
    static void EndIfHostGone()
    {
        if (ReferenceEquals(handler, null) || handler) return;
        handler = null;
        conn?.Close();
        conn = null;
        offline = synced = inLobby = false;
        roomList = new RoomInfo[0];
        LeftRoom();
        views.Clear();
        isMessageQueueRunning = true;
    }

    internal static void Service(float deltaTime)
    {
        while (isMessageQueueRunning && conn != null && conn.Inbox.TryDequeue(out object[] m)) Dispatch(m);
        if (conn != null && isMessageQueueRunning && synced)
        {
            if ((pingTimer += deltaTime) >= 1f) { pingTimer = 0; conn.Send(Op.Ping, clock.Elapsed.TotalMilliseconds); }
            if (room != null && (serializeTimer += deltaTime) >= 1f / Math.Max(1, sendRateOnSerialize))
            {
                serializeTimer = 0;
                var batch = new List<object>();
                foreach (var v in LiveViews())
                {
                    if (!v.isMine || !v.gameObject.activeInHierarchy) continue;
                    var stream = new PhotonStream(true, null);
                    Serialize(v, stream);
                    object[] data = stream.ToArray();
                    if (data.Length > 0) { batch.Add(v.viewID); batch.Add(data); }
                }
                if (batch.Count > 0) conn.Send(Op.Serialize, batch.ToArray());
            }
        }
        conn?.Flush();
    }

    /// <summary>
    /// This stub calls every MonoBehaviour on the view's object that has a two-parameter
    /// OnPhotonSerializeView, while PUN calls only the view's observed components. The info passed
    /// here is a default-constructed PhotonMessageInfo, whereas PUN's carries the sender and the
    /// send time.
    /// </summary>
    static void Serialize(PhotonView view, PhotonStream stream)
    {
        foreach (var mb in view.GetComponents<UnityEngine.MonoBehaviour>())
            foreach (var mi in Methods(mb.GetType(), "OnPhotonSerializeView", false))
                if (mi.GetParameters().Length == 2) { Call(mb, mi, new object[] { stream, new PhotonMessageInfo() }); break; }
    }

    static void LeftRoom()
    {
        room = null;
        players.Clear();
        localPlayer.ID = -1;
        masterId = 0;
    }

    static void Dropped()
    {
        synced = inLobby = false;
        roomList = new RoomInfo[0];
        LeftRoom();
        Fire("OnDisconnectedFromPhoton");
    }

    static void Dispatch(object[] m)
    {
        switch ((byte)m[0])
        {
            case Connection.Opened:
                conn.Send(Op.Connect, gameVersion, localPlayer.name, clock.Elapsed.TotalMilliseconds);
                break;
            case Connection.Failed:
                conn = null;
                Fire("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                break;
            case Connection.Lost:
                conn = null;
                Dropped();
                break;
            case Op.Connect:
            case Op.Ping:
                {
                    double now = clock.Elapsed.TotalMilliseconds, roundTrip = now - (double)m[1];
                    clockOffset = ((int)m[2] + roundTrip / 2 - now) / 1000.0;
                    bool first = !synced;
                    synced = true;
                    if (first && autoJoinLobby) conn.Send(Op.JoinLobby);
                    else if (first) Fire("OnConnectedToMaster");
                    break;
                }
            case Op.JoinLobby:
                inLobby = true;
                Fire("OnJoinedLobby");
                break;
            case Op.RoomList:
                roomList = ((object[])m[1]).Cast<object[]>().Select(r => new RoomInfo((string)r[0], (int)r[1], (int)r[2], (Hashtable)r[4])).ToArray();
                Fire("OnReceivedRoomListUpdate");
                break;
            case Op.Joined:
                inLobby = false;
                room = new Room((string)m[1], (Hashtable)m[2], (int)m[4], (bool)m[5], (bool)m[6]);
                players.Clear();
                localPlayer.ID = (int)m[7];
                masterId = (int)m[8];
                lastViewNumber = 0;
                foreach (object[] p in (object[])m[9])
                {
                    int id = (int)p[0];
                    players[id] = id == localPlayer.ID ? localPlayer : new PhotonPlayer(id, (string)p[1], false) { customProperties = (Hashtable)p[2] };
                }
                Fire("OnJoinedRoom");
                break;
            case Op.Error:
                {
                    byte request = (byte)m[1];
                    string callback = request == Op.CreateRoom ? "OnPhotonCreateRoomFailed" : request == Op.JoinRandom ? "OnPhotonRandomJoinFailed" : "OnPhotonJoinRoomFailed";
                    Fire(callback, (object)new object[] { m[2], m[3] });
                    break;
                }
            case Op.PlayerJoined:
                {
                    var p = new PhotonPlayer((int)m[1], (string)m[2], false) { customProperties = (Hashtable)m[3] };
                    players[p.ID] = p;
                    Fire("OnPhotonPlayerConnected", p);
                    break;
                }
            case Op.PlayerLeft:
                {
                    int actor = (int)m[1], oldMaster = masterId;
                    var p = FindPlayer(actor);
                    players.Remove(actor);
                    DestroyOwned(actor);
                    masterId = (int)m[2];
                    if (masterId != oldMaster) Fire("OnMasterClientSwitched", masterClient);
                    if (p != null) Fire("OnPhotonPlayerDisconnected", p);
                    break;
                }
            case Op.SetProps:
                {
                    int actor = (int)m[1];
                    var changed = (Hashtable)m[2];
                    if (room == null) break;
                    if (actor == 0) { Merge(room.customProperties, changed); Fire("OnPhotonCustomRoomPropertiesChanged", changed); }
                    else if (FindPlayer(actor) is PhotonPlayer p)
                    {
                        Merge(p.customProperties, changed);
                        Fire("OnPhotonPlayerPropertiesChanged", (object)new object[] { p, changed });
                    }
                    break;
                }
            case Op.SetName:
                if (FindPlayer((int)m[1]) is PhotonPlayer named) named.name = (string)m[2];
                break;
            case Op.RoomFlags:
                room?.SetFlags((bool)m[1], (bool)m[2]);
                break;
            case Op.Rpc:
                {
                    var view = FindView((int)m[1]);
                    if (view) Execute(view, (string)m[2], (object[])m[3]);
                    else Debug.LogWarning("Received RPC " + m[2] + " for view " + m[1] + ", which does not exist here.");
                    break;
                }
            case Op.Instantiate:
                {
                    var ids = (object[])m[5];
                    if (ids.Length > 0 && !FindView((int)ids[0])) Spawn((string)m[2], (Vector3)m[3], (Quaternion)m[4], (int)m[1], ids);
                    break;
                }
            case Op.Destroy:
                {
                    var view = FindView((int)m[1]);
                    if (view) Object.Destroy(view.gameObject);
                    break;
                }
            case Op.DestroyPlayer:
                DestroyOwned((int)m[1]);
                break;
            case Op.Serialize:
                {
                    var batch = (object[])m[2];
                    for (int i = 0; i + 1 < batch.Length; i += 2)
                    {
                        var view = FindView((int)batch[i]);
                        if (view && !view.isMine) Serialize(view, new PhotonStream(false, (object[])batch[i + 1]));
                    }
                    break;
                }
        }
    }
}

// Stand-in for the network service: a relay on a loopback address. Per game version a lobby of rooms; per room the
// players (actor number, name, properties), room properties and the keys shown in the lobby, max players, open,
// visible, the master client (lowest actor present) and a cache of instantiations for late joiners. No auth,
// regions or encryption. Server time is milliseconds since the server started.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PhotonServer
{
    /// <summary>
    /// Accepts TCP clients on a background thread and serves each on its own thread, which reads
    /// messages until the stream ends and runs each one through the opcode switch under a single
    /// lock, so peers, rooms and their caches change for one message at a time. Rooms are found by
    /// game version and name. Entering gives the next actor number, replays the room's cached
    /// instantiations to the newcomer and tells the others. Leaving drops the leaver's cached
    /// entries, removes an emptied room and sends the others the new master. Lobby peers of the
    /// same version get a fresh room list when a room's players, flags or lobby-shown properties
    /// change. Start must run before Port gives the bound port.
    /// </summary>
    public class RelayServer
    {
        class Peer
        {
            public TcpClient Tcp;
            public Stream Stream;
            public string Version, Name = "";
            public bool InLobby;
            public Room Room;
            public int Actor;
            public IDictionary Props = new Dictionary<object, object>();
        }

        class Room
        {
            public string Name, Version;
            public IDictionary Props;
            public string[] LobbyKeys;
            public int MaxPlayers, NextActor = 1;
            public bool Open, Visible;
            public List<Peer> Players = new List<Peer>();
            public List<object[]> Cache = new List<object[]>();
            public int Master => Players.Count == 0 ? 0 : Players.Min(p => p.Actor);
        }

        readonly string host;
        int port;
        TcpListener listener;
        volatile bool stopped;
        readonly object gate = new object();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Wire wire = new Wire();
        readonly List<Peer> peers = new List<Peer>();
        readonly List<Room> rooms = new List<Room>();

        public RelayServer(string host, int port) { this.host = host; this.port = port; }

        public int Port => port;

        public void Start()
        {
            IPAddress address = IPAddress.TryParse(host, out var a) ? a : Dns.GetHostAddresses(host)[0];
            // Clients reach this relay over TCP on the given port, while the Photon service uses
            // 5055 as a UDP port.
            listener = new TcpListener(address, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "relay accept" }.Start();
        }

        public void Stop()
        {
            stopped = true;
            listener?.Stop();
            lock (gate) foreach (var p in peers.ToList()) p.Tcp.Close();
        }

        int Now => (int)clock.ElapsedMilliseconds;

        void Accept()
        {
            while (!stopped)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); } catch { return; }
                tcp.NoDelay = true;
                var peer = new Peer { Tcp = tcp, Stream = tcp.GetStream() };
                lock (gate) peers.Add(peer);
                new Thread(() => Serve(peer)) { IsBackground = true, Name = "relay peer" }.Start();
            }
        }

        void Serve(Peer peer)
        {
            try
            {
                object[] m;
                while ((m = wire.Receive(peer.Stream)) != null)
                    lock (gate) Handle(peer, m);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { }
            catch (Exception e) { Console.Error.WriteLine("Relay dropped a peer after a bad message: " + e); }
            lock (gate)
            {
                peers.Remove(peer);
                Leave(peer);
            }
            peer.Tcp.Close();
        }

        void Send(Peer p, params object[] m)
        {
            try { wire.Send(p.Stream, m); } catch (Exception) { /* the peer's reader notices the drop */ }
        }

        void ToOthers(Peer from, params object[] m)
        {
            foreach (var p in from.Room.Players) if (p != from) Send(p, m);
        }

        void Handle(Peer p, object[] m)
        {
            switch ((byte)m[0])
            {
                case Op.Connect:
                    p.Version = (string)m[1];
                    p.Name = (string)m[2] ?? "";
                    Send(p, Op.Connect, m[3], Now);
                    break;
                case Op.Ping:
                    Send(p, Op.Ping, m[1], Now);
                    break;
                case Op.JoinLobby:
                    p.InLobby = true;
                    Send(p, Op.JoinLobby);
                    Send(p, Op.RoomList, RoomList(p.Version));
                    break;
                case Op.CreateRoom:
                    {
                        string name = (string)m[1] ?? Guid.NewGuid().ToString();
                        if (Find(p.Version, name) != null)
                            Send(p, Op.Error, Op.CreateRoom, 32766, "A game with the specified id already exist.");
                        else
                            Enter(p, Create(p.Version, name, m), (IDictionary)m[7]);
                        break;
                    }
                case Op.JoinRoom:
                    TryJoin(p, Find(p.Version, (string)m[1]), (IDictionary)m[2], Op.JoinRoom);
                    break;
                case Op.JoinOrCreate:
                    {
                        var room = Find(p.Version, (string)m[1]);
                        if (room == null) Enter(p, Create(p.Version, (string)m[1], m), (IDictionary)m[7]);
                        else TryJoin(p, room, (IDictionary)m[7], Op.JoinOrCreate);
                        break;
                    }
                case Op.JoinRandom:
                    {
                        var expected = (IDictionary)m[1];
                        int max = Convert.ToInt32(m[2]);
                        var room = rooms.FirstOrDefault(r => r.Version == p.Version && r.Open && r.Visible && HasSpace(r)
                            && (max == 0 || r.MaxPlayers == max) && Matches(r, expected));
                        if (room == null) Send(p, Op.Error, Op.JoinRandom, 32760, "No match found");
                        else Enter(p, room, (IDictionary)m[3]);
                        break;
                    }
                case Op.SetProps:
                    {
                        if (p.Room == null) break;
                        int actor = (int)m[1];
                        var props = (IDictionary)m[2];
                        var target = actor == 0 ? p.Room.Props : p.Room.Players.FirstOrDefault(x => x.Actor == actor)?.Props;
                        if (target == null) break;
                        Merge(target, props);
                        ToOthers(p, Op.SetProps, actor, props);
                        if (actor == 0 && p.Room.LobbyKeys.Any(k => props.Contains(k))) PushLobby(p.Room.Version);
                        break;
                    }
                case Op.SetName:
                    p.Name = (string)m[1];
                    if (p.Room != null) ToOthers(p, Op.SetName, p.Actor, p.Name);
                    break;
                case Op.RoomFlags:
                    if (p.Room == null) break;
                    p.Room.Open = (bool)m[1];
                    p.Room.Visible = (bool)m[2];
                    ToOthers(p, Op.RoomFlags, m[1], m[2]);
                    PushLobby(p.Room.Version);
                    break;
                case Op.Rpc:
                    {
                        if (p.Room == null) break;
                        int kind = Convert.ToInt32(m[1]), actor = (int)m[2];
                        if (kind == 2) actor = p.Room.Master;
                        foreach (var x in p.Room.Players)
                            if (kind == 1 ? x != p : x.Actor == actor) Send(x, Op.Rpc, m[3], m[4], m[5]);
                        break;
                    }
                case Op.Instantiate:
                    {
                        if (p.Room == null) break;
                        var ev = new object[] { Op.Instantiate, p.Actor, m[1], m[2], m[3], m[4] };
                        p.Room.Cache.Add(ev);
                        ToOthers(p, ev);
                        break;
                    }
                case Op.Destroy:
                    if (p.Room == null) break;
                    p.Room.Cache.RemoveAll(e => ((object[])e[5]).Contains(m[1]));
                    ToOthers(p, Op.Destroy, m[1]);
                    break;
                case Op.DestroyPlayer:
                    if (p.Room == null) break;
                    p.Room.Cache.RemoveAll(e => e[1].Equals(m[1]));
                    ToOthers(p, Op.DestroyPlayer, m[1]);
                    break;
                case Op.Serialize:
                    if (p.Room != null) ToOthers(p, Op.Serialize, p.Actor, m[1]);
                    break;
            }
        }

        Room Find(string version, string name) => rooms.FirstOrDefault(r => r.Version == version && r.Name == name);

        static bool HasSpace(Room r) => r.MaxPlayers == 0 || r.Players.Count < r.MaxPlayers;

        // Random matchmaking looks at the properties the room shows in the lobby.
        static bool Matches(Room r, IDictionary expected)
        {
            if (expected == null) return true;
            foreach (DictionaryEntry e in expected)
                if (!r.LobbyKeys.Contains(e.Key as string) || !r.Props.Contains(e.Key) || !Equals(r.Props[e.Key], e.Value)) return false;
            return true;
        }

        Room Create(string version, string name, object[] m)
        {
            var room = new Room
            {
                Name = name, Version = version, Props = new Dictionary<object, object>(),
                LobbyKeys = (string[])m[3] ?? new string[0], MaxPlayers = Convert.ToInt32(m[4]),
                Open = (bool)m[5], Visible = (bool)m[6]
            };
            if (m[2] != null) Merge(room.Props, (IDictionary)m[2]);
            rooms.Add(room);
            return room;
        }

        void TryJoin(Peer p, Room room, IDictionary playerProps, byte request)
        {
            if (room == null) Send(p, Op.Error, request, 32758, "Game does not exist");
            else if (!room.Open) Send(p, Op.Error, request, 32764, "Game closed");
            else if (!HasSpace(room)) Send(p, Op.Error, request, 32765, "Game full");
            else Enter(p, room, playerProps);
        }

        void Enter(Peer p, Room room, IDictionary playerProps)
        {
            if (p.Room != null) Leave(p);
            p.InLobby = false;
            p.Room = room;
            p.Actor = room.NextActor++;
            p.Props = new Dictionary<object, object>();
            if (playerProps != null) Merge(p.Props, playerProps);
            room.Players.Add(p);
            var players = room.Players.Select(x => (object)new object[] { x.Actor, x.Name, x.Props }).ToArray();
            Send(p, Op.Joined, room.Name, room.Props, room.LobbyKeys, room.MaxPlayers, room.Open, room.Visible, p.Actor, room.Master, players);
            foreach (var ev in room.Cache) Send(p, ev);
            ToOthers(p, Op.PlayerJoined, p.Actor, p.Name, p.Props);
            PushLobby(room.Version);
        }

        // The leaver's objects go from the cache; the others drop them, and a new master follows from the actors left.
        void Leave(Peer p)
        {
            var room = p.Room;
            if (room == null) return;
            p.Room = null;
            room.Players.Remove(p);
            room.Cache.RemoveAll(e => (int)e[1] == p.Actor);
            if (room.Players.Count == 0) rooms.Remove(room);
            else foreach (var x in room.Players) Send(x, Op.PlayerLeft, p.Actor, room.Master);
            PushLobby(room.Version);
        }

        static void Merge(IDictionary target, IDictionary changes)
        {
            var entries = new List<DictionaryEntry>();
            foreach (DictionaryEntry e in changes) entries.Add(e);
            foreach (var e in entries)
                if (e.Value == null) target.Remove(e.Key); else target[e.Key] = e.Value;
        }

        object[] RoomList(string version) => rooms.Where(r => r.Version == version && r.Visible).Select(r =>
        {
            var shown = new Dictionary<object, object>();
            foreach (var k in r.LobbyKeys) if (r.Props.Contains(k)) shown[k] = r.Props[k];
            return (object)new object[] { r.Name, r.Players.Count, r.MaxPlayers, r.Open, shown };
        }).ToArray();

        void PushLobby(string version)
        {
            object[] list = null;
            foreach (var p in peers)
                if (p.InLobby && p.Version == version) Send(p, Op.RoomList, list ??= RoomList(version));
        }
    }
}

// Stand-in for the network client library: the small types beside PhotonNetwork (players, rooms, room options,
// targets, the serialization stream, the RPC attribute, the property table and Photon.MonoBehaviour).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon
{
    /// <summary>Property table: a missing key reads as null; ToString lists the keys with their values.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { TryGetValue(key, out object value); return value; }
            set { base[key] = value; }
        }

        public override string ToString() => "{" + string.Join(", ", this.Select(e => e.Key + "=" + e.Value)) + "}";
    }
}

namespace Photon
{
    /// <summary>Base for scripts that reach their view through photonView.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others }

public enum DisconnectCause { ExceptionOnConnect, MaxCcuReached }

/// <summary>Passed to OnPhotonSerializeView beside the stream.</summary>
public struct PhotonMessageInfo { }

public class PhotonPlayer
{
    internal PhotonPlayer(int id, string name, bool isLocal) { ID = id; this.name = name; this.isLocal = isLocal; }

    /// <summary>Actor number in the room (-1 outside one).</summary>
    public int ID { get; internal set; }
    public string name { get; internal set; }
    internal readonly bool isLocal;
    public Hashtable customProperties { get; internal set; } = new Hashtable();

    /// <summary>Merges the given properties (a null value removes the key) here and for everyone in the room.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet) => PhotonNetwork.SetProps(this, propertiesToSet);

    public override string ToString() => "#" + ID.ToString("00") + " '" + name + "'" + (PhotonNetwork.masterClient == this ? " (master)" : "");
}

/// <summary>A room as the lobby lists it: only the properties the room shows in the lobby.</summary>
public class RoomInfo
{
    readonly int count;

    internal RoomInfo(string name, int playerCount, int maxPlayers, Hashtable properties)
    {
        this.name = name; count = playerCount; this.maxPlayers = maxPlayers; customProperties = properties;
    }

    public string name { get; }
    public virtual int playerCount => count;
    public int maxPlayers { get; }
    public Hashtable customProperties { get; }
}

/// <summary>The room this client is in.</summary>
public class Room : RoomInfo
{
    bool isOpen, isVisible;

    internal Room(string name, Hashtable properties, int maxPlayers, bool open, bool visible) : base(name, 0, maxPlayers, properties)
    {
        isOpen = open; isVisible = visible;
    }

    public override int playerCount => PhotonNetwork.playerList.Length;
    public bool open { get => isOpen; set { isOpen = value; PhotonNetwork.SendRoomFlags(); } }
    public bool visible { get => isVisible; set { isVisible = value; PhotonNetwork.SendRoomFlags(); } }

    internal void SetFlags(bool open, bool visible) { isOpen = open; isVisible = visible; }

    /// <summary>Merges the given properties (a null value removes the key) here and for everyone in the room.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
        => PhotonNetwork.SetProps(null, propertiesToSet);
}

public class RoomOptions
{
    public bool isVisible = true;
    public bool isOpen = true;
    public byte maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

/// <summary>What OnPhotonSerializeView writes on the owner and reads, in the same order, on the others.</summary>
public class PhotonStream
{
    readonly List<object> data;
    int next;

    internal PhotonStream(bool writing, object[] received)
    {
        isWriting = writing;
        data = received == null ? new List<object>() : new List<object>(received);
    }

    public bool isWriting { get; }
    public void SendNext(object obj) => data.Add(obj);
    public object ReceiveNext() => data[next++];
    internal object[] ToArray() => data.ToArray();
}

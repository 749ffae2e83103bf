// Stand-in for the network service: the small tagged binary format and the message numbers shared by the relay
// and the client. A message is an object[] whose first item is its Op byte, sent as a 4-byte length and the tagged
// value. Replies and relayed events carry the number of the request they answer or relay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace PhotonServer
{
    public struct WireVector3
    {
        public float x, y, z;
        public WireVector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct WireQuaternion
    {
        public float x, y, z, w;
        public WireQuaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public static class Op
    {
        public const byte Connect = 1;       // {version, name, stamp} -> {stamp, serverMs}
        public const byte Ping = 2;          // {stamp} -> {stamp, serverMs}
        public const byte JoinLobby = 3;     // {} -> {} then RoomList
        public const byte RoomList = 4;      // -> {object[] of {name, playerCount, maxPlayers, open, lobbyProps}}
        public const byte CreateRoom = 5;    // {name|null, props, lobbyKeys, max, open, visible, playerProps}
        public const byte JoinRoom = 6;      // {name, playerProps}
        public const byte JoinRandom = 7;    // {expectedProps|null, max, playerProps}
        public const byte JoinOrCreate = 8;  // like CreateRoom
        public const byte Joined = 9;        // -> {name, props, lobbyKeys, max, open, visible, myActor, master, players}
        public const byte Error = 10;        // -> {request op, code, message}
        public const byte PlayerJoined = 11; // -> {actor, name, props}
        public const byte PlayerLeft = 12;   // -> {actor, master}
        public const byte SetProps = 13;     // {actor (0: room), props}
        public const byte SetName = 14;      // {name} / -> {actor, name}
        public const byte RoomFlags = 15;    // {open, visible}
        public const byte Rpc = 16;          // {target (1 others, 2 master, 3 actor), actor, viewId, method, args} -> {viewId, method, args}
        public const byte Instantiate = 17;  // {prefab, position, rotation, viewIds} -> {actor, prefab, position, rotation, viewIds}
        public const byte Destroy = 18;      // {viewId}
        public const byte DestroyPlayer = 19;// {actor}
        public const byte Serialize = 20;    // {object[] viewId, data, ...} -> {actor, batch}
    }

    /// <summary>Tagged codec; the client derives from it to read and write its own table and vector types.</summary>
    public class Wire
    {
        public virtual IDictionary NewTable() => new Dictionary<object, object>();
        public virtual object NewVector3(float x, float y, float z) => new WireVector3(x, y, z);
        public virtual object NewQuaternion(float x, float y, float z, float w) => new WireQuaternion(x, y, z, w);
        protected virtual object Plain(object v) => v;

        public void Write(BinaryWriter w, object v)
        {
            v = Plain(v);
            switch (v)
            {
                case null: w.Write((byte)0); break;
                case bool b: w.Write((byte)1); w.Write(b); break;
                case byte b: w.Write((byte)2); w.Write(b); break;
                case int i: w.Write((byte)3); w.Write(i); break;
                case float f: w.Write((byte)4); w.Write(f); break;
                case double d: w.Write((byte)5); w.Write(d); break;
                case string s: w.Write((byte)6); w.Write(s); break;
                case string[] a: w.Write((byte)7); w.Write(a.Length); foreach (var s in a) Write(w, s); break;
                case WireVector3 p: w.Write((byte)8); w.Write(p.x); w.Write(p.y); w.Write(p.z); break;
                case WireQuaternion q: w.Write((byte)9); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
                case object[] a: w.Write((byte)10); w.Write(a.Length); foreach (var o in a) Write(w, o); break;
                case IDictionary d:
                    w.Write((byte)11); w.Write(d.Count);
                    foreach (DictionaryEntry e in d) { Write(w, e.Key); Write(w, e.Value); }
                    break;
                default: throw new NotSupportedException("Cannot send a value of type " + v.GetType());
            }
        }

        public object Read(BinaryReader r)
        {
            byte tag = r.ReadByte();
            switch (tag)
            {
                case 0: return null;
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt32();
                case 4: return r.ReadSingle();
                case 5: return r.ReadDouble();
                case 6: return r.ReadString();
                case 7: { var a = new string[r.ReadInt32()]; for (int i = 0; i < a.Length; i++) a[i] = (string)Read(r); return a; }
                case 8: return NewVector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 9: return NewQuaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 10: { var a = new object[r.ReadInt32()]; for (int i = 0; i < a.Length; i++) a[i] = Read(r); return a; }
                case 11:
                    {
                        var d = NewTable();
                        int n = r.ReadInt32();
                        for (int i = 0; i < n; i++) { var k = Read(r); d[k] = Read(r); }
                        return d;
                    }
                default: throw new InvalidDataException("Unknown tag " + tag);
            }
        }

        /// <summary>Writes one length-prefixed message.</summary>
        public void Send(Stream s, object[] message)
        {
            var body = new MemoryStream();
            body.Write(new byte[4], 0, 4);
            Write(new BinaryWriter(body), message);
            var bytes = body.ToArray();
            BitConverter.TryWriteBytes(new Span<byte>(bytes, 0, 4), bytes.Length - 4);
            s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads one message; null when the stream has ended.</summary>
        public object[] Receive(Stream s)
        {
            var head = new byte[4];
            if (!Fill(s, head)) return null;
            var body = new byte[BitConverter.ToInt32(head, 0)];
            if (!Fill(s, body)) return null;
            return (object[])Read(new BinaryReader(new MemoryStream(body)));
        }

        static bool Fill(Stream s, byte[] buffer)
        {
            for (int got = 0; got < buffer.Length;)
            {
                int n = s.Read(buffer, got, buffer.Length - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }
    }
}

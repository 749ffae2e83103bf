// Stand-in for the network client library: the hidden handler object (kept across level loads) that runs the
// network each frame, the TCP link to the relay with its reader thread, and the codec's view of engine types.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using PhotonServer;
using UnityEngine;

class PhotonHandler : MonoBehaviour
{
    void Update() => PhotonNetwork.Service(Time.deltaTime);
    /// <summary>
    /// This stub flushes sends every frame, and Service flushes them too. PUN's handler sends only
    /// at the interval set by sendRate.
    /// </summary>
    void LateUpdate() => PhotonNetwork.SendOutgoingCommands();
}

class ClientWire : Wire
{
    public override IDictionary NewTable() => new ExitGames.Client.Photon.Hashtable();
    public override object NewVector3(float x, float y, float z) => new Vector3(x, y, z);
    public override object NewQuaternion(float x, float y, float z, float w) => new Quaternion(x, y, z, w);
    protected override object Plain(object v) => v is Vector3 p ? new WireVector3(p.x, p.y, p.z)
        : v is Quaternion q ? new WireQuaternion(q.x, q.y, q.z, q.w) : v;
}

/// <summary>One TCP link; the reader thread queues each message, plus Opened, Failed or Lost.</summary>
class Connection
{
    internal const byte Opened = 250, Failed = 251, Lost = 252;
    internal readonly ConcurrentQueue<object[]> Inbox = new ConcurrentQueue<object[]>();
    readonly ClientWire wire = new ClientWire();
    TcpClient tcp;
    Stream output;
    volatile bool closed;

    internal Connection(string address)
    {
        int colon = address.LastIndexOf(':');
        string host = colon < 0 ? address : address.Substring(0, colon);
        int port = colon < 0 ? 5055 : int.Parse(address.Substring(colon + 1));
        new Thread(() => Run(host, port)) { IsBackground = true, Name = "network client" }.Start();
    }

    void Run(string host, int port)
    {
        try
        {
            tcp = new TcpClient { NoDelay = true };
            tcp.Connect(host, port);
            if (closed) { tcp.Close(); return; }
            output = new BufferedStream(tcp.GetStream());
        }
        catch (Exception) { Inbox.Enqueue(new object[] { Failed }); return; }
        Inbox.Enqueue(new object[] { Opened });
        try
        {
            object[] m;
            while ((m = wire.Receive(tcp.GetStream())) != null) Inbox.Enqueue(m);
        }
        catch (Exception) { }
        if (!closed) Inbox.Enqueue(new object[] { Lost });
    }

    internal void Send(params object[] message)
    {
        if (closed || output == null) return;
        try { wire.Send(output, message); }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    internal void Flush()
    {
        if (closed || output == null) return;
        try { output.Flush(); }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    internal void Close()
    {
        Flush();
        closed = true;
        tcp?.Close();
    }
}

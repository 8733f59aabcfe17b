// Stand-in for Godot's high-level multiplayer, in-process (own code, not Godot's): a server "listens" in
// this process on its port and clients of this process join it; nothing is sent or replicated.
using System;
using System.Collections.Generic;

namespace Godot;

public partial class MultiplayerPeer : RefCounted
{
    public enum ConnectionStatus { Disconnected, Connecting, Connected }
    public enum TransferModeEnum { Unreliable, UnreliableOrdered, Reliable }
    internal MultiplayerApi api;
    public virtual int GetUniqueId() => 1;
    public virtual ConnectionStatus GetConnectionStatus() => ConnectionStatus.Connected;
    public virtual void Close() { }
    internal virtual bool IsServer() => true;
    internal virtual void Poll() { }
}

public partial class OfflineMultiplayerPeer : MultiplayerPeer { }

public partial class ENetMultiplayerPeer : MultiplayerPeer
{
    static readonly Dictionary<int, ENetMultiplayerPeer> servers = new();
    static readonly Random random = new();
    readonly List<ENetMultiplayerPeer> clients = new();
    ENetMultiplayerPeer server;
    ConnectionStatus status = ConnectionStatus.Disconnected;
    bool isServer;
    int id, port, maxClients, polls;

    public override int GetUniqueId() => id;
    public override ConnectionStatus GetConnectionStatus() => status;
    internal override bool IsServer() => isServer;

    public Error CreateServer(int port, int maxClients = 32, int maxChannels = 0, int inBandwidth = 0, int outBandwidth = 0)
    {
        if (servers.ContainsKey(port)) return Error.AlreadyInUse;
        (servers[port], this.port, this.maxClients, isServer, id, status) = (this, port, maxClients, true, 1, ConnectionStatus.Connected);
        return Error.Ok;
    }

    // Joins a server of this process on that port at the first poll of the client's tree that finds one; with
    // none within 5 s (300 polls) the attempt times out, so the menu a client start frees is gone by then.
    public Error CreateClient(string address, int port, int channelCount = 0, int inBandwidth = 0, int outBandwidth = 0, int localPort = 0)
    {
        (this.port, status) = (port, ConnectionStatus.Connecting);
        return Error.Ok;
    }

    internal override void Poll()
    {
        if (status != ConnectionStatus.Connecting) return;
        if (servers.TryGetValue(port, out var host) && host.clients.Count < host.maxClients)
        {
            (server, id, status) = (host, random.Next(2, int.MaxValue), ConnectionStatus.Connected);
            host.clients.Add(this);
            // The server learns of the client through peer_connected, while the client gets only
            // connected_to_server; in Godot the client also receives peer_connected for the server
            // (id 1).
            host.api?.EmitSignal("peer_connected", (long)id);
            api?.EmitSignal("connected_to_server");
        }
        else if (++polls == 300)
        {
            status = ConnectionStatus.Disconnected;
            api?.EmitSignal("connection_failed");
        }
    }

    public override void Close()
    {
        if (status == ConnectionStatus.Disconnected) return;
        status = ConnectionStatus.Disconnected;
        if (isServer)
        {
            servers.Remove(port);
            foreach (var client in clients.ToArray()) client.Close();
        }
        else if (server != null)
        {
            server.clients.Remove(this);
            server.api?.EmitSignal("peer_disconnected", (long)id);
            server = null;
            api?.EmitSignal("server_disconnected");
        }
    }
}

public partial class MultiplayerApi : RefCounted
{
    public enum RpcMode { Disabled, AnyPeer, Authority }
    MultiplayerPeer peer;

    public MultiplayerApi() => MultiplayerPeer = null;

    public MultiplayerPeer MultiplayerPeer
    {
        get => peer;
        set { peer = value ?? new OfflineMultiplayerPeer(); peer.api = this; }
    }

    public int GetUniqueId() => peer.GetUniqueId();
    public bool IsServer() => peer.IsServer();
    internal void Poll() => peer.Poll();

    public delegate void PeerConnectedEventHandler(long id);
    public delegate void PeerDisconnectedEventHandler(long id);
    public event PeerConnectedEventHandler PeerConnected { add => On("peer_connected", value, true); remove => On("peer_connected", value, false); }
    public event PeerDisconnectedEventHandler PeerDisconnected { add => On("peer_disconnected", value, true); remove => On("peer_disconnected", value, false); }
    public event Action ConnectedToServer { add => On("connected_to_server", value, true); remove => On("connected_to_server", value, false); }
    public event Action ConnectionFailed { add => On("connection_failed", value, true); remove => On("connection_failed", value, false); }
    public event Action ServerDisconnected { add => On("server_disconnected", value, true); remove => On("server_disconnected", value, false); }
}

public partial class MultiplayerSpawner : Node { }
public partial class MultiplayerSynchronizer : Node { }

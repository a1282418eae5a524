// Stand-in for Unity Netcode for GameObjects (Unity.Netcode), only what the plug-in and the game stand-ins call; one process, no real networking.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode;

public enum NetworkDelivery { ReliableSequenced = 3 }

/// <summary>The session: one process is the host (client id 0) or one client (id 1).</summary>
public partial class NetworkManager : MonoBehaviour
{
    public const ulong ServerClientId = 0;
    public static NetworkManager Singleton { get; private set; }

    public bool IsHost { get; private set; }
    public bool IsServer { get; private set; }
    public bool IsClient { get; private set; }
    public bool IsListening { get; private set; }
    public ulong LocalClientId { get; private set; }
    private readonly List<ulong> _clients = new List<ulong>();
    public CustomMessagingManager CustomMessagingManager { get; private set; }

    public event Action OnClientStarted;
    public event Action<bool> OnServerStopped;
    public event Action<bool> OnClientStopped;
    public event Action<ulong> OnClientConnectedCallback;

    private void Awake()
    {
        Singleton = this;
        CustomMessagingManager ??= new CustomMessagingManager(this);
    }

    private void OnDestroy()
    {
        if (IsListening) Shutdown();
        if (Singleton == this) Singleton = null;
    }

    public bool StartHost()
    {
        if (IsListening) return false;
        Awake();
        IsHost = IsServer = IsClient = IsListening = true;
        LocalClientId = ServerClientId;
        _clients.Clear();
        _clients.Add(ServerClientId);
        OnClientStarted?.Invoke();
        OnClientConnectedCallback?.Invoke(ServerClientId);
        return true;
    }

    public bool StartClient()
    {
        if (IsListening) return false;
        Awake();
        IsClient = IsListening = true;
        IsHost = IsServer = false;
        LocalClientId = 1;
        _clients.Clear();
        OnClientStarted?.Invoke();
        OnClientConnectedCallback?.Invoke(LocalClientId);
        return true;
    }

    /// <summary>Stand-in only: a remote client joins the host (raises OnClientConnectedCallback).</summary>
    public void ConnectClient(ulong clientId)
    {
        if (!IsServer || _clients.Contains(clientId)) return;
        _clients.Add(clientId);
        OnClientConnectedCallback?.Invoke(clientId);
    }

    public void Shutdown(bool discardMessageQueue = false)
    {
        if (!IsListening) return;
        bool wasHost = IsHost, wasServer = IsServer, wasClient = IsClient;
        IsHost = IsServer = IsClient = IsListening = false;
        _clients.Clear();
        CustomMessagingManager?.Clear();
        if (wasServer) OnServerStopped?.Invoke(wasHost);
        if (wasClient) OnClientStopped?.Invoke(wasHost);
    }
}

/// <summary>Named messages: what reaches this process is handed to its own handlers at once.</summary>
public partial class CustomMessagingManager
{
    public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

    private readonly NetworkManager _manager;
    private readonly Dictionary<string, HandleNamedMessageDelegate> _handlers = new Dictionary<string, HandleNamedMessageDelegate>();

    public CustomMessagingManager(NetworkManager manager) => _manager = manager;

    internal void Clear() => _handlers.Clear();

    public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => _handlers[name] = callback;

    public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream,
        NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
    {
        // Only the peer living in this process can receive it.
        if (_manager.IsListening && clientId == _manager.LocalClientId) Receive(messageName, _manager.LocalClientId, messageStream.ToArray());
    }

    public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream,
        NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
    {
        if (!_manager.IsServer) throw new InvalidOperationException("Clients may only send named messages to the server");
        // The host is one of the clients, so it gets its own broadcast.
        if (_manager.IsClient) Receive(messageName, _manager.LocalClientId, messageStream.ToArray());
    }

    // A message arriving from a peer: here only the loop-back of this process's own sends.
    private void Receive(string messageName, ulong senderClientId, byte[] data)
    {
        if (_handlers.TryGetValue(messageName, out var handler))
            using (var reader = new FastBufferReader(data, Unity.Collections.Allocator.Temp)) handler(senderClientId, reader);
    }
}

public abstract partial class NetworkBehaviour : MonoBehaviour
{
    // Same values as the stage enum the RPC code of the real library uses.
    public enum __RpcExecStage { Send = 0, Execute = 1 }
    public __RpcExecStage __rpc_exec_stage;

    public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
    public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
    public ulong OwnerClientId { get { var o = NetworkObject; return o != null ? o.OwnerClientId : NetworkManager.ServerClientId; } }
    public bool IsOwner => NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening && NetworkManager.Singleton.LocalClientId == OwnerClientId;

    /// <summary>Stand-in only, the generated RPC code: <c>if (!RpcStage(() => XServerRpc(a), toServer: true)) return;</c>
    /// True when the body runs now (execute stage, set back to send). On the host the call comes straight back
    /// under the execute stage; a client's ServerRpc reaches no server in this process.</summary>
    protected bool RpcStage(Action resend, bool toServer)
    {
        if (__rpc_exec_stage == __RpcExecStage.Execute) { __rpc_exec_stage = __RpcExecStage.Send; return true; }
        if (!IsServer) return false;
        __rpc_exec_stage = __RpcExecStage.Execute;
        try { resend(); }
        finally { __rpc_exec_stage = __RpcExecStage.Send; }
        return false;
    }
}

public sealed partial class NetworkObject : MonoBehaviour
{
    private static ulong _nextId = 1;
    // The library keeps this in its spawn manager.
    internal static readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();

    public ulong NetworkObjectId { get; private set; }
    public ulong OwnerClientId { get; private set; }
    public bool IsSpawned { get; private set; }
    public bool AutoObjectParentSync = true;
    public bool DontDestroyWithOwner;

    // Spawned by the server, which owns it until ChangeOwnership.
    public void Spawn(bool destroyWithScene = false)
    {
        if (IsSpawned) throw new InvalidOperationException("Object is already spawned");
        NetworkObjectId = _nextId++;
        OwnerClientId = NetworkManager.ServerClientId;
        IsSpawned = true;
        SpawnedObjects[NetworkObjectId] = this;
    }

    public void ChangeOwnership(ulong newOwnerClientId) => OwnerClientId = newOwnerClientId;

    public void Despawn(bool destroy = true)
    {
        if (!IsSpawned) return;
        Unregister();
        if (destroy) Destroy(gameObject);
    }

    private void Unregister()
    {
        IsSpawned = false;
        SpawnedObjects.Remove(NetworkObjectId);
    }

    private void OnDestroy() { if (IsSpawned) Unregister(); }
}

public partial struct NetworkObjectReference
{
    public ulong NetworkObjectId { get; }

    public NetworkObjectReference(NetworkObject networkObject)
    {
        if (networkObject == null) throw new ArgumentNullException(nameof(networkObject));
        if (!networkObject.IsSpawned) throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
        NetworkObjectId = networkObject.NetworkObjectId;
    }

    public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
    {
        NetworkObject.SpawnedObjects.TryGetValue(NetworkObjectId, out networkObject);
        if (networkObject == null) networkObject = null; // destroyed objects count as missing
        return networkObject != null;
    }

    public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);
}

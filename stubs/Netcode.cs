// Stand-in for Netcode for GameObjects (Unity.Netcode and its UnityTransport): the peers of this process, joined in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        static readonly List<NetworkManager> running = new List<NetworkManager>();
        readonly Dictionary<ulong, NetworkManager> clients = new Dictionary<ulong, NetworkManager>();
        readonly List<NetworkBehaviour> spawned = new List<NetworkBehaviour>();
        NetworkManager server;
        ulong nextClientId;

        public static NetworkManager Singleton
        {
            get { lock (running) return running.FirstOrDefault(); }
        }

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public ulong LocalClientId { get; private set; }

        public event Action<ulong> OnClientConnectedCallback;

        void OnEnable()
        {
            lock (running) running.Add(this);
        }

        void OnDisable()
        {
            lock (running) running.Remove(this);
        }

        public bool StartHost() => Serve(true);

        public bool StartServer() => Serve(false);

        bool Serve(bool client)
        {
            lock (running)
            {
                if (IsServer || IsClient) return false;
                IsServer = true;
                IsClient = client;
                LocalClientId = 0;
                nextClientId = 1;
            }
            foreach (var behaviour in FindObjectsOfType<NetworkObject>().SelectMany(o => o.gameObject.GetComponents<NetworkBehaviour>()))
            {
                behaviour.manager = this;
                lock (running) spawned.Add(behaviour);
                behaviour.OnNetworkSpawn();
            }
            if (client) OnClientConnectedCallback?.Invoke(LocalClientId);
            return true;
        }

        /// <summary>
        /// Unlike Netcode, starting a client here spawns no behaviours and calls no OnNetworkSpawn
        /// on the client's side.
        /// </summary>
        public bool StartClient()
        {
            NetworkManager host;
            lock (running)
            {
                if (IsServer || IsClient) return false;
                IsClient = true;
                host = server = running.FirstOrDefault(m => m.IsServer);
                if (host != null)
                {
                    LocalClientId = host.nextClientId++;
                    host.clients[LocalClientId] = this;
                }
            }
            // Only the server's callback fires here; in Netcode the connecting client's own
            // OnClientConnectedCallback fires as well.
            host?.OnClientConnectedCallback?.Invoke(LocalClientId);
            return true;
        }

        public void Shutdown()
        {
            NetworkBehaviour[] despawned;
            NetworkManager[] dropped;
            lock (running)
            {
                despawned = spawned.ToArray();
                spawned.Clear();
                dropped = clients.Values.ToArray();
                clients.Clear();
                server?.clients.Remove(LocalClientId);
                server = null;
            }
            foreach (var behaviour in despawned) behaviour.OnNetworkDespawn();
            lock (running) IsServer = IsClient = false;
            foreach (var client in dropped) client.Shutdown();
        }
    }

    public class NetworkObject : MonoBehaviour { }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        internal NetworkManager manager;

        public bool IsServer => manager != null && manager.IsServer;
        /// <summary>
        /// Always 0 in this stub, whereas Netcode gives the id of the client that owns the object.
        /// </summary>
        public ulong OwnerClientId => 0;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;
        T value;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    /// <summary>
    /// These RPC attributes only mark methods here, so a call runs where it is made; in Netcode
    /// such calls are sent to the server or to the clients.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public interface IReaderWriter
    {
        void SerializeValue<TValue>(ref TValue value);
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public struct BufferSerializer<T> where T : IReaderWriter
    {
        readonly T readerWriter;

        public BufferSerializer(T readerWriter) => this.readerWriter = readerWriter;

        public void SerializeValue<TValue>(ref TValue value) => readerWriter.SerializeValue(ref value);
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public RelayServerData RelayServerData { get; private set; }

        public void SetRelayServerData(RelayServerData serverData) => RelayServerData = serverData;
    }
}

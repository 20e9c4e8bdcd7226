/*
 * Forwards starting as server, host or client, and shutting down, to the NetworkManager singleton.
 */
using Unity.Netcode;
using UnityEngine;

public class NetCodeManager : MonoBehaviour
{
    public void StartServer() => NetworkManager.Singleton.StartServer();
    public void StartHost() => NetworkManager.Singleton.StartHost();
    public void StartClient() => NetworkManager.Singleton.StartClient();
    public void Disconnect() => NetworkManager.Singleton.Shutdown();
}

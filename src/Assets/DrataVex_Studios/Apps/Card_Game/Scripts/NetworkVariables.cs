/*
 * Exposes the most recently awakened instance statically and owns the networked game data
 * variable.
 */
using Unity.Netcode;
using UnityEngine;

public class NetworkVariables : NetworkBehaviour
{
    public static NetworkVariables Singelton;
    private void Awake()
    {
        Singelton = this;
    }

    public NetworkVariable<NetworkGameData> GameData = new();
}

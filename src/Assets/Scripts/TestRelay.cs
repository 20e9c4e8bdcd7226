/*
 * A singleton component that wraps Relay service calls. CreateNewRelay gets an allocation and its
 * join code, points the UnityTransport at it over DTLS and starts a host; JoinRelay does the same
 * from a code and starts a client. Both run through RelayTask, which logs a RelayServiceException
 * as an error and lets the returned task complete normally, while any other exception still faults
 * it.
 */
using System;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;

[Serializable]
public struct RelayOptions
{
    public int maxConnections;
}

public class TestRelay : Core.Singelton<TestRelay>
{
    /// <summary>
    /// Null until CreateNewRelay gets a code; joining a relay does not set it.
    /// </summary>
    public string JoinCode { get; private set; }

    public Task CreateNewRelay(RelayOptions options) => RelayTask(async () =>
    {
        Allocation allocation = await RelayService.Instance.CreateAllocationAsync(options.maxConnections);
        JoinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
        Log("Relay created with join code: " + JoinCode);
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(new RelayServerData(allocation, "dtls"));
        NetworkManager.Singleton.StartHost();
    });

    public Task JoinRelay(string code) => RelayTask(async () =>
    {
        JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(code);
        Log("Joined relay with join code: " + code);
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(new RelayServerData(allocation, "dtls"));
        NetworkManager.Singleton.StartClient();
    });

    static async Task RelayTask(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (RelayServiceException e)
        {
            Error(e.Message);
        }
    }
}

/*
 * Wraps Unity Lobby service calls for a generic lobby base: joining by ID, by code, with a
 * password or by quick join, and leaving. Each join stores the returned Lobby through the lobby
 * property, whose setter records LobbyID and rebuilds lobbyInfo as a display snapshot of lobby and
 * player data. While lobby is non-null, Update counts down two timers: one sends a heartbeat ping
 * every 15 seconds, the other refetches the lobby every 1.1 seconds and calls OnLobbyRefresh.
 * Every service call goes through LobbyTask, which reports LobbyServiceException messages through
 * Error instead of letting them propagate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;

using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Netcode;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;

/// <summary>
/// The type parameter is the concrete subclass itself, passed on to LobbyBase.
/// </summary>
public abstract class NetCodeLobby<LobbyType> : LobbyBase<LobbyType> where LobbyType : NetCodeLobby<LobbyType>
{
    private const float heartbeatPulse = 15f;
    private const float lobbyUpdateTime = 1.1f;

    /// <summary>
    /// Both timers start at their full period, and nothing here resets them on join or leave, so a
    /// new lobby inherits whatever time is left.
    /// </summary>
    private float hearbeatTimer = heartbeatPulse;
    private float lobbyUpdateFrame = lobbyUpdateTime;
    private Lobby m_lobby;

    protected override string EnvironmentKey => lobby?.EnvironmentId;
    public string LobbyCode => lobby?.LobbyCode;
    protected Lobby lobby 
    {
        // Returns null whenever InLobby is false, even if m_lobby is still set, which pauses the
        // heartbeat and refresh loops.
        get => InLobby ? m_lobby : null;
        set
        {
            m_lobby = value;
            if (value == null)
            {
                // Clearing resets lobbyInfo to default but leaves LobbyID at its last value.
                lobbyInfo = default;
                return;
            }

            LobbyID = value.Id;
            lobbyInfo = new TestLobby.LobbyOptions
            {
                hostID = value.HostId,
                lobbyName = value.Name,
                isPrivate = value.IsPrivate,
                password = value.HasPassword ? "YES" : "NO",
                availableSlots = value.AvailableSlots,
                maxPlayers = value.MaxPlayers,
                lobbyData = new List<TestLobby.LobbyDataField>(),
                playerData = new List<TestLobby.PlayerDataField>(),
            };

            if (value.Data != null)
            {
                foreach (var item in value.Data)
                {
                    lobbyInfo.lobbyData.Add(new TestLobby.LobbyDataField
                    (
                        item.Key,
                        item.Value.Visibility,
                        item.Value.Value,
                        item.Value.Index
                    ));
                }
            }

            if (value.Players != null)
            {
                foreach (var item in value.Players)
                {
                    if (item.Data != null)
                    {
                        foreach (var player in item.Data)
                        {
                            lobbyInfo.playerData.Add(new TestLobby.PlayerDataField
                            (
                                player.Key,
                                player.Value.Visibility,
                                player.Value.Value
                            ));
                        }
                        // Adds a "---" separator after each player's entries; players whose Data
                        // is null add neither entries nor a separator.
                        lobbyInfo.playerData.Add(new TestLobby.PlayerDataField
                        (
                                "---",
                                PlayerDataObject.VisibilityOptions.Private,
                                "---"
                        ));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only exceptions of type Exc are caught; any other exception propagates out of the awaited
    /// task.
    /// </summary>
    protected async Task Try <Exc>(Task action, Action<Exc> exception = null) where Exc : Exception
    {
        try
        {
            await action;
        }
        catch (Exc ex)
        {
            Error(ex.Message);
            exception?.Invoke(ex);
        }
    }

    /// <summary>
    /// Fixes the caught type to LobbyServiceException for all lobby calls.
    /// </summary>
    protected async Task LobbyTask(Task action, Action<LobbyServiceException> exception = null) => await Try(action, exception);

    private void Update()
    {
        SendLobbyHeartbeat();
        LobbyUpdates();
    }

    private void SendLobbyHeartbeat()
    {
        if (lobby != null)
        {
            hearbeatTimer -= Time.deltaTime;
            // At 60 frames per second deltaTime is about 0.0167, so the 15-second timer drops
            // below zero after roughly 900 frames.
            if (hearbeatTimer < 0f)
            {
                Log("Heartbeat pulse.", LogType.Log);
                Ping();
                hearbeatTimer = heartbeatPulse;
            }
        }
    }

    /// <summary>
    /// async void, so Update does not wait for the ping to finish.
    /// </summary>
    private async void Ping()
    {
        await LobbyTask
        (
            LobbyService.Instance.SendHeartbeatPingAsync(LobbyID) 
        );
    }

    private void LobbyUpdates()
    {
        if (lobby != null)
        {
            lobbyUpdateFrame -= Time.deltaTime;
            if (lobbyUpdateFrame < 0f)
            {
                refreshLobby();
                lobbyUpdateFrame = lobbyUpdateTime;  
            }
        }
    }
    private async void refreshLobby()
    {
        await LobbyTask
        (
            new Func<Task>(async () =>
            {
                lobby = await LobbyService.Instance.GetLobbyAsync(LobbyID);
                OnLobbyRefresh();
            })()
        );
    }
    /// <summary>
    /// Hook for subclasses, called after each successful periodic refresh.
    /// </summary>
    protected virtual void OnLobbyRefresh() { }

    protected override async Task<string> joinLobby(string lobbyID)
    {
        string joinedLobbyID = null;
        // The join runs through Task.Run; if it throws a LobbyServiceException, joinedLobbyID
        // stays null, so callers get null on failure.
        await LobbyTask
        (
            Task.Run(async () =>
            {
                lobby = await Lobbies.Instance.JoinLobbyByIdAsync(lobbyID);
                joinedLobbyID = lobby.Id;
            })
        );
        return joinedLobbyID;
    }
    /// <summary>
    /// Same as the ID join, but passes the password through JoinLobbyByIdOptions.
    /// </summary>
    protected override async Task<string> joinLobby(string lobbyID, string password)
    {
        string joinedLobbyID = null;
        await LobbyTask
        (
            Task.Run(async () =>
            {
                JoinLobbyByIdOptions opt = new JoinLobbyByIdOptions
                {
                    Password = password,
                };

                lobby = await Lobbies.Instance.JoinLobbyByIdAsync(lobbyID, opt);
                joinedLobbyID = lobby.Id;
            })
        );
        return joinedLobbyID;
    }
    /// <summary>
    /// Joins using the short lobby code rather than the lobby ID; returns null on failure.
    /// </summary>
    protected override async Task<string> joinLobbyWithCode(string code)
    {
        string joinedLobbyID = null;
        await LobbyTask
        (
            Task.Run(async () =>
            {
                lobby = await Lobbies.Instance.JoinLobbyByCodeAsync(code);
                joinedLobbyID = lobby.Id;
            })
        );
        return joinedLobbyID;
    }
    /// <summary>
    /// Code join with the password passed through JoinLobbyByCodeOptions.
    /// </summary>
    protected override async Task<string> joinLobbyWithCode(string code, string password)
    {
        string joinedLobbyID = null;
        await LobbyTask
        (
            Task.Run(async () =>
            {
                JoinLobbyByCodeOptions opt = new JoinLobbyByCodeOptions
                {
                    Password = password,
                };

                lobby = await Lobbies.Instance.JoinLobbyByCodeAsync(code, opt);
                joinedLobbyID = lobby.Id;
            })
        );
        return joinedLobbyID;
    }
    /// <summary>
    /// Lets the service choose a lobby to join; returns its ID, or null on failure.
    /// </summary>
    protected override async Task<string> quickJoinLobby()
    {
        string joinedLobbyID = null;
        await LobbyTask
        (
            Task.Run(async () =>
            {
                lobby = await Lobbies.Instance.QuickJoinLobbyAsync();
                joinedLobbyID = lobby.Id;
            })
        );
        return joinedLobbyID;
    }
    /// <summary>
    /// Removes this player from the lobby named by LobbyID, returning true only if the call
    /// completed; the lobby property itself is not cleared here.
    /// </summary>
    protected override async Task<bool> leaveLobby()
    {
        bool success = false;
        await LobbyTask
        (
            Task.Run(async () =>
            {
                await LobbyService.Instance.RemovePlayerAsync(LobbyID, authenticator.PlayerID);
                success = true;
            })
        );
        return success;
    }
}

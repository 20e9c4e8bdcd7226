/*
 * Base for lobby singletons. Each public join method does nothing while already in a lobby;
 * otherwise it awaits the subclass's join. A non-blank lobby ID then fires the inspector event,
 * the OnLobbyJoined hook and the static callback, in that order. Leaving calls the subclass, and
 * only on success clears the ID and fires the leave events. A sign-out from the authenticator
 * clears the ID without either step. Log prefixes messages with the current lobby ID and
 * environment name.
 */
using System;
using System.Threading.Tasks;
using Controllers.Utility.Events;
using Editor;
using Helpers.Extensions;
using UnityEngine;
using UnityEngine.Events;

public abstract class LobbyBase<LobbyType> : AuthenticatedService<LobbyType>, ILobby where LobbyType : LobbyBase<LobbyType>
{
    public static Core.StringCallback OnJoinedLobby;
    public static Core.VoidCallback OnLobbyLeft;
    [SerializeField][ReadOnly] private string lobbyID;
    [SerializeField][ReadOnly] protected TestLobby.LobbyOptions lobbyInfo;
    [Header("Events")]
    [SerializeField] StringEvent m_OnJoinedLobby;
    [SerializeField] UnityEvent m_OnLobbyLeft;

    protected abstract int maxPlayers { get; }

    protected abstract Task<string> joinLobby(string lobbyID);
    protected abstract Task<string> joinLobby(string lobbyID, string password);
    protected abstract Task<string> joinLobbyWithCode(string code);
    protected abstract Task<string> joinLobbyWithCode(string code, string password);
    protected abstract Task<string> quickJoinLobby();
    protected abstract Task<bool> leaveLobby();

    /// <summary>
    /// LobbyID changes only through its protected setter and Disconnect, so a subclass must assign
    /// it for InLobby to become true; JoinEvents does not set it.
    /// </summary>
    public bool InLobby => !LobbyID.IsNullOrWhiteSpace();
    public string LobbyID { get => lobbyID; protected set => lobbyID = value; }
    /// <summary>
    /// Clamped to at least one; for example, a subclass value of 0 gives 1.
    /// </summary>
    public int MaxPlayers => Math.Max(1, maxPlayers);

    protected virtual string EnvironmentKey => null;

    private void OnEnable() => authenticator.OnSignOut += Disconnect;

    private void OnDisable() => authenticator.OnSignOut -= Disconnect;

    void JoinEvents(string id)
    {
        if (!id.IsNullOrWhiteSpace())
        {
            Log("Joined lobby.");
            m_OnJoinedLobby?.Invoke(id);
            OnLobbyJoined(id);
            OnJoinedLobby?.Invoke(id);
        }
    }

    public async Task JoinLobby(string lobbyID)
    {
        if (InLobby) return;
        JoinEvents(await joinLobby(lobbyID));
    }

    public async Task JoinLobby(string lobbyID, string password)
    {
        if (InLobby) return;
        JoinEvents(await joinLobby(lobbyID, password));
    }

    public async Task JoinLobbyWithCode(string code)
    {
        if (InLobby) return;
        JoinEvents(await joinLobbyWithCode(code));
    }

    public async Task JoinLobbyWithCode(string code, string password)
    {
        if (InLobby) return;
        JoinEvents(await joinLobbyWithCode(code, password));
    }

    public async Task QuickJoinLobby()
    {
        if (InLobby) return;
        JoinEvents(await quickJoinLobby());
    }

    /// <summary>
    /// Clears the ID without telling the lobby service and without raising leave events.
    /// </summary>
    void Disconnect() => LobbyID = string.Empty;

    public async void LeaveLobby()
    {
        if (InLobby)
        {
            if (await leaveLobby())
            {
                Disconnect();
                m_OnLobbyLeft?.Invoke();
                OnLeaveLobby();
                OnLobbyLeft?.Invoke();
            }
        }
    }

    protected virtual void OnLobbyJoined(string lobbyID) { }
    protected virtual void OnLeaveLobby() { }

    public static void Log(object message, LogType type = LogType.Log, string GenerateLogFile = "")
    {
        string details = "";
        if (Core.Singelton<LobbyType>.Exists() && Core.Singelton<LobbyType>.Instance().InLobby)
        {
            LobbyType lobby = Core.Singelton<LobbyType>.Instance();
            // Produces, for example, "[Lobby | <id> (<environment>)]: message"; the environment
            // part appears only when EnvironmentKey is non-null.
            details = $" | {lobby.LobbyID}" + (lobby.EnvironmentKey != null ? $" ({lobby.EnvironmentName(lobby.EnvironmentKey)})" : "");
        }
        Core.Behaviour.Log($"[Lobby{details}]: {message}", type, GenerateLogFile);
    }
}

// Stand-in for Unity Gaming Services Lobby (Unity.Services.Lobbies): an in-memory lobby store for this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public string Id { get; set; }
        public string LobbyCode { get; set; }
        public string Name { get; set; }
        public string HostId { get; set; }
        public bool IsPrivate { get; set; }
        public int MaxPlayers { get; set; }
        public int AvailableSlots => MaxPlayers - Players.Count;
        public bool HasPassword => !string.IsNullOrEmpty(Password);
        public string EnvironmentId { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
        public List<Player> Players { get; set; }
        internal string Password { get; set; }

        /// <summary>
        /// Copy returns all lobby and player data whatever its visibility, while the Lobby service
        /// hides member and private data from callers not allowed to see it.
        /// </summary>
        internal Lobby Copy()
        {
            var copy = (Lobby)MemberwiseClone();
            copy.Data = Clone(Data);
            copy.Players = Players.ConvertAll(p => new Player(p.Id, Clone(p.Data)));
            return copy;
        }

        internal static Dictionary<string, T> Clone<T>(Dictionary<string, T> data) => data == null ? null : new(data);
    }

    public class Player
    {
        public Player(string id = null, Dictionary<string, PlayerDataObject> data = null)
        {
            Id = id;
            Data = data;
        }

        public string Id { get; set; }
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    public class PlayerDataObject
    {
        public PlayerDataObject(VisibilityOptions visibility, string value)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }

        public enum VisibilityOptions { Public, Member, Private }
    }

    public class DataObject
    {
        public DataObject(VisibilityOptions visibility, string value, IndexOptions index = default)
        {
            Visibility = visibility;
            Value = value;
            Index = index;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
        public IndexOptions Index { get; }

        public enum VisibilityOptions { Public, Member, Private }
        public enum IndexOptions { S1, S2, S3, S4, S5, N1, N2, N3, N4, N5 }
    }

    public class QueryFilter
    {
        /// <summary>
        /// The arguments are dropped here, so no filter ever takes effect, unlike in the Lobby
        /// service.
        /// </summary>
        public QueryFilter(FieldOptions field, string value, OpOptions op) { }

        public enum FieldOptions { Name, MaxPlayers, AvailableSlots, Password, S1, S2, S3, S4, S5, N1, N2, N3, N4, N5 }
        public enum OpOptions { EQ, CONTAINS, LE, GE }
    }

    public class QueryOrder
    {
        public QueryOrder(bool asc, FieldOptions field) { }

        public enum FieldOptions { Created, Name, LobbyId, MaxPlayers, LastUpdated }
    }

    public class QueryResponse
    {
        public List<Lobby> Results { get; set; }
    }
}

namespace Unity.Services.Lobbies
{
    /// <summary>
    /// Lacks IsPrivate, IsLocked and Password, so lobbies created here start public with no
    /// password.
    /// </summary>
    public class CreateLobbyOptions
    {
        public Player Player { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class UpdateLobbyOptions
    {
        public string HostId { get; set; }
        public int? MaxPlayers { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
        public bool? IsPrivate { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
    }

    public class UpdatePlayerOptions
    {
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    public class JoinLobbyByIdOptions
    {
        public string Password { get; set; }
    }

    public class JoinLobbyByCodeOptions
    {
        public string Password { get; set; }
    }

    public class QuickJoinLobbyOptions { }

    public class QueryLobbiesOptions
    {
        public int Count { get; set; }
        public List<QueryFilter> Filters { get; set; }
        public List<QueryOrder> Order { get; set; }
    }

    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message) { }
    }

    public static class Lobbies
    {
        public static LobbyService Instance => LobbyService.Instance;
    }

    public class LobbyService
    {
        readonly List<Lobby> lobbies = new();

        public static LobbyService Instance { get; } = new();

        static string Caller => AuthenticationService.Instance.PlayerId;

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null) => Run(() =>
        {
            var id = Caller;
            string code;
            do code = ServiceCall.Code();
            while (lobbies.Exists(l => l.LobbyCode == code));
            var lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString(),
                LobbyCode = code,
                Name = lobbyName,
                HostId = id,
                MaxPlayers = maxPlayers,
                EnvironmentId = Guid.Empty.ToString(),
                Data = Lobby.Clone(options?.Data) ?? new(),
                Players = new() { new Player(id, Lobby.Clone(options?.Player?.Data)) }
            };
            lobbies.Add(lobby);
            return lobby.Copy();
        });

        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options = null) => Run(() => Join(Get(lobbyId), options?.Password));

        public Task<Lobby> JoinLobbyByCodeAsync(string lobbyCode, JoinLobbyByCodeOptions options = null) => Run(() => Join(lobbies.Find(l => l.LobbyCode == lobbyCode) ?? throw new LobbyServiceException("Lobby not found."), options?.Password));

        public Task<Lobby> QuickJoinLobbyAsync(QuickJoinLobbyOptions options = null) => Run(() =>
        {
            var id = Caller;
            return Join(lobbies.Find(l => l.AvailableSlots > 0 && !l.HasPassword && !l.Players.Exists(p => p.Id == id)) ?? throw new LobbyServiceException("No lobby to quick join."), null);
        });

        public Task<Lobby> GetLobbyAsync(string lobbyId) => Run(() => Get(lobbyId).Copy());

        /// <summary>
        /// Only checks that the lobby exists; lobbies never go inactive here, whereas the service
        /// marks a lobby inactive when heartbeats stop.
        /// </summary>
        public Task SendHeartbeatPingAsync(string lobbyId) => Run(() => Get(lobbyId));

        public Task DeleteLobbyAsync(string lobbyId) => Run(() => lobbies.Remove(Get(lobbyId)));

        /// <summary>
        /// There is no check that the caller is the host, which the service requires for lobby
        /// updates.
        /// </summary>
        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options) => Run(() =>
        {
            var lobby = Get(lobbyId);
            if (options.HostId != null) Member(lobby, options.HostId);
            if (options.MaxPlayers < lobby.Players.Count) throw new LobbyServiceException("Max players is below the player count.");
            lobby.HostId = options.HostId ?? lobby.HostId;
            lobby.MaxPlayers = options.MaxPlayers ?? lobby.MaxPlayers;
            lobby.IsPrivate = options.IsPrivate ?? lobby.IsPrivate;
            lobby.Name = options.Name ?? lobby.Name;
            lobby.Password = options.Password ?? lobby.Password;
            Merge(lobby.Data, options.Data);
            return lobby.Copy();
        });

        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options) => Run(() =>
        {
            var lobby = Get(lobbyId);
            var player = Member(lobby, playerId);
            Merge(player.Data ??= new(), options.Data);
            return lobby.Copy();
        });

        /// <summary>
        /// Any caller can remove any member here; the service allows this only to the host or to
        /// the player themself.
        /// </summary>
        public Task RemovePlayerAsync(string lobbyId, string playerId) => Run(() =>
        {
            var lobby = Get(lobbyId);
            var index = lobby.Players.IndexOf(Member(lobby, playerId));
            lobby.Players.RemoveAt(index);
            if (lobby.Players.Count == 0) lobbies.Remove(lobby);
            else if (lobby.HostId == playerId) lobby.HostId = lobby.Players[index % lobby.Players.Count].Id;
            return lobby;
        });

        /// <summary>
        /// Results include private lobbies and ignore filters and order, while the service leaves
        /// private lobbies out of queries.
        /// </summary>
        public Task<QueryResponse> QueryLobbiesAsync(QueryLobbiesOptions options = null) => Run(() => new QueryResponse
        {
            Results = lobbies.Take(options?.Count > 0 ? options.Count : lobbies.Count).Select(l => l.Copy()).ToList()
        });

        Lobby Get(string lobbyId) => lobbies.Find(l => l.Id == lobbyId) ?? throw new LobbyServiceException("Lobby not found.");

        static Player Member(Lobby lobby, string playerId) => lobby.Players.Find(p => p.Id == playerId) ?? throw new LobbyServiceException("Player not found.");

        static Lobby Join(Lobby lobby, string password)
        {
            if (lobby.HasPassword && password != lobby.Password) throw new LobbyServiceException("Incorrect password.");
            var id = Caller;
            if (!lobby.Players.Exists(p => p.Id == id))
            {
                if (lobby.AvailableSlots <= 0) throw new LobbyServiceException("Lobby is full.");
                lobby.Players.Add(new Player(id));
            }
            return lobby.Copy();
        }

        static void Merge<T>(Dictionary<string, T> target, Dictionary<string, T> changes)
        {
            if (changes != null) foreach (var pair in changes) target[pair.Key] = pair.Value;
        }

        Task<T> Run<T>(Func<T> work) => ServiceCall.Run(lobbies, work);
    }
}

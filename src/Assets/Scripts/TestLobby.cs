/*
 * Runs a two-player test lobby on Unity Lobby. It creates, queries, updates and deletes lobbies,
 * kicks players and moves the host role, all through the LobbyService singleton. Each service call
 * is wrapped in LobbyTask, and most first wait for authenticator.SignedIn, which Start begins by
 * connecting. Starting a game is a handoff: the host creates a relay and writes its join code into
 * lobby data under "JoinCode", and when OnLobbyRefresh sees that key on a non-host, that player
 * joins the same relay. Both sides then run OnGameStart, and LobbyOptions carries settings for
 * creation, search and update, with each method reading only the fields it needs.
 */
using System.Collections.Generic;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;
using Core;
using System.Threading.Tasks;
using Helpers;
using Helpers.Extensions;
using Data.Utility;
using System.Linq;

public class TestLobby : NetCodeLobby<TestLobby>{
    /// <summary>
    /// Used as the value of the password filter in ListLobbies, in place of the password the caller
    /// passes.
    /// </summary>
    protected const string passwordPrefix = "{@}";
    protected override int maxPlayers => 2;
    [SerializeField] Text RoomCode;
    public Canvas LobbyCanvas;
    /// <summary>
    /// Set while CreateNewLobby is running, so that a second call returns at the guard instead of
    /// creating another lobby.
    /// </summary>
    bool creatingNewLobby;

    /// <summary>
    /// Starts the sign-in that CreateNewLobby, the ListLobbies overloads and the other calls wait
    /// on through Timer.WaitUntil.
    /// </summary>
    private async void Start() {
        await authenticator.Connect();
    }

    [ContextMenu("Create Lobby")]
    public async void CreateLobby() {
        await CreateNewLobby();
    }

    public async Task CreateNewLobby(LobbyOptions? options = null){
        // Returns at once while a creation is already in progress or this client already has a
        // lobby.
        if (creatingNewLobby || InLobby) return;

        await Timer.WaitUntil(() => authenticator.SignedIn);

        creatingNewLobby = true;

        await LobbyTask(Task.Run(async () => {
            string lobbyName = "Test lobby";
            int maxPlayers = this.MaxPlayers;
            // Stays null when no options are given, so CreateLobbyAsync uses the service defaults
            // for the host player and lobby data.
            CreateLobbyOptions newLobbyOptions = null;

            if (options.HasValue) {
                var value = options.Value;
                var playerData = new Dictionary<string, PlayerDataObject>();
                // Each PlayerDataField is name, visibility, value, read as Item1 to Item3.
                // Dictionary.Add throws on a repeated field name, so names must be unique.
                if (value.playerData != null) foreach (var dataField in value.playerData) playerData.Add(dataField.Item1, new PlayerDataObject(dataField.Item2, dataField.Item3));
				var data = new Dictionary<string, DataObject>();
                // Lobby fields also carry an index slot as Item4, which ListLobbies later matches
                // when filtering.
                if (value.lobbyData != null) foreach (var dataField in value.lobbyData) data.Add(dataField.Item1, new DataObject(dataField.Item2, dataField.Item3, dataField.Item4));

                var player = new Unity.Services.Lobbies.Models.Player(data: playerData);

                newLobbyOptions = new CreateLobbyOptions{
                    Player = player,
					Data = data
                };
            }

            // The created lobby replaces the cached lobby, which LobbyID, InLobby and IsLobbyHost
            // read afterwards.
            this.lobby = await LobbyService.Instance.CreateLobbyAsync(lobbyName, maxPlayers, newLobbyOptions);

            Log($"'{this.lobby.Name}' was created with max players: {this.lobby.MaxPlayers}.", LogType.Log);

            // Runs on the Task.Run thread, which is why the override posts its UI change to the
            // main-thread dispatcher.
            OnLobbyJoined(LobbyID);
        }));

        creatingNewLobby = false;
    }

    private async Task ListLobbies(LobbyOptions options) {
        await LobbyTask(Task.Run(async () => {
            //Wait until the player is signed in.
            await Timer.WaitUntil(() => authenticator.SignedIn);

            // Default filters.
            var filters = new List<QueryFilter>();
            // Name matches by substring, so "Test" finds "Test lobby".
            if (!options.lobbyName.IsNullOrWhiteSpace()) filters.Add(new(QueryFilter.FieldOptions.Name, options.lobbyName, QueryFilter.OpOptions.CONTAINS));
            // Values below 2 add no filter. With maxPlayers 4, only lobbies capped at 4 or fewer
            // players are returned.
            if (options.maxPlayers >= 2) filters.Add(new(QueryFilter.FieldOptions.MaxPlayers, $"{options.maxPlayers}", QueryFilter.OpOptions.LE));
            // With availableSlots 1, only lobbies with at least one free slot are returned. A
            // value of 0 adds no filter.
            if (options.availableSlots > 0) filters.Add(new(QueryFilter.FieldOptions.AvailableSlots, $"{options.availableSlots}", QueryFilter.OpOptions.GE));
            // A non-blank password only switches this filter on. The text compared is the prefix
            // constant.
            if (!options.password.IsNullOrWhiteSpace()) filters.Add(new(QueryFilter.FieldOptions.Password, passwordPrefix, QueryFilter.OpOptions.CONTAINS));
            if (options.lobbyData != null) foreach(var field in options.lobbyData){
                var value = field.Item3;
                // Each lobby data field becomes an equality filter on the index slot it was stored
                // in. Fields whose index matches no case add nothing.
                switch (field.Item4) {
                    case DataObject.IndexOptions.S1: filters.Add(new(QueryFilter.FieldOptions.S1, value, QueryFilter.OpOptions.EQ)); break;
                    case DataObject.IndexOptions.S2: filters.Add(new(QueryFilter.FieldOptions.S2, value, QueryFilter.OpOptions.EQ)); break;
                    case DataObject.IndexOptions.S3: filters.Add(new(QueryFilter.FieldOptions.S3, value, QueryFilter.OpOptions.EQ)); break;
                    case DataObject.IndexOptions.S4: filters.Add(new(QueryFilter.FieldOptions.S4, value, QueryFilter.OpOptions.EQ)); break;
                    case DataObject.IndexOptions.S5: filters.Add(new(QueryFilter.FieldOptions.S5, value, QueryFilter.OpOptions.EQ)); break;
                    case DataObject.IndexOptions.N1: filters.Add(new(QueryFilter.FieldOptions.N1, value, QueryFilter.OpOptions.EQ)); break;
                    case DataObject.IndexOptions.N2: filters.Add(new(QueryFilter.FieldOptions.N2, value, QueryFilter.OpOptions.EQ)); break;
                    case DataObject.IndexOptions.N3: filters.Add(new(QueryFilter.FieldOptions.N3, value, QueryFilter.OpOptions.EQ)); break;
                    case DataObject.IndexOptions.N4: filters.Add(new(QueryFilter.FieldOptions.N4, value, QueryFilter.OpOptions.EQ)); break;
                    case DataObject.IndexOptions.N5: filters.Add(new(QueryFilter.FieldOptions.N5, value, QueryFilter.OpOptions.EQ)); break;
                }
            }

            //Structure how lobby data is ordered.
            var order = new List<QueryOrder>();
            // SortOrder.Descending is the first enum member, so a default LobbyOptions sorts
            // descending, and a default orderBy is DateCreated.
            var ascending = options.sortOrder == SortOrder.Ascending;
            switch (options.orderBy) {
                case OrderLobbyBy.DateCreated: order.Add(new(ascending, QueryOrder.FieldOptions.Created)); break;
                case OrderLobbyBy.Name: order.Add(new(ascending, QueryOrder.FieldOptions.Name)); break;
                case OrderLobbyBy.ID: order.Add(new(ascending, QueryOrder.FieldOptions.LobbyId)); break;
                case OrderLobbyBy.MaxPlayers: order.Add(new(ascending, QueryOrder.FieldOptions.MaxPlayers)); break;
                case OrderLobbyBy.DateUpdated: order.Add(new(ascending, QueryOrder.FieldOptions.LastUpdated)); break;
            }

            //Combine the filters and order structure to the querying options.
            QueryLobbiesOptions lobbySettings = new() { Count = options.count > 0 ? options.count : 10, Filters = filters, Order = order };
            var response = await LobbyService.Instance.QueryLobbiesAsync(lobbySettings);

            Log($"Found {response.Results.Count} lobbies!", LogType.Log);
            foreach(var lobby in response.Results){
                Log($"Found lobby '{lobby.Name}' with max players: {lobby.MaxPlayers}.", LogType.Log);
            }
        }));
    }
    /// <summary>
    /// Queries with no filters, ordering or count, leaving all of these to the service defaults.
    /// </summary>
    private async Task ListLobbies() {
        await LobbyTask(Task.Run(async () => {
            //Wait until the player is signed in.
            await Timer.WaitUntil(() => authenticator.SignedIn);

            var response = await LobbyService.Instance.QueryLobbiesAsync();

            Log($"Found {response.Results.Count} lobbies!", LogType.Log);
            foreach(var lobby in response.Results){
                Log($"Found lobby '{lobby.Name}' with max players: {lobby.MaxPlayers}.", LogType.Log);
            }
        }));
    }

    public async Task UpdateLobbyData(LobbyOptions lobbyData) {
        await LobbyTask(Task.Run(async () => {
            var options = new UpdateLobbyOptions();

            // Only non-blank values and a positive maxPlayers are sent, so other fields in
            // UpdateLobbyOptions are left unset.
            if (!lobbyData.hostID.IsNullOrWhiteSpace()) options.HostId = lobbyData.hostID;
            if (lobbyData.maxPlayers > 0) options.MaxPlayers = lobbyData.maxPlayers;

            var newData = new Dictionary<string, DataObject>();
            if (lobbyData.lobbyData != null) foreach (var dataField in lobbyData.lobbyData) {
                // Null entries in the list are skipped instead of throwing.
                if (dataField == null) continue;
				newData.Add(dataField.Item1, new DataObject(dataField.Item2, dataField.Item3, dataField.Item4));
			}
			// Data is sent on every call, even as an empty dictionary when lobbyData is null.
			options.Data = newData;

			// Sent on every call, so an options value that never sets isPrivate sends false, as
			// ChangeLobbyHost does.
			options.IsPrivate = lobbyData.isPrivate;

			if (!lobbyData.lobbyName.IsNullOrWhiteSpace()) options.Name = lobbyData.lobbyName;

            if (!lobbyData.password.IsNullOrWhiteSpace()) options.Password = lobbyData.password;

			// Keeps the cached lobby in step with the server's copy returned after the update.
			lobby = await LobbyService.Instance.UpdateLobbyAsync(LobbyID, options);
        }));
    }

    public Task UpdatePlayerData(LobbyOptions playerData) {
        // Targets the signed-in player's own entry.
        return UpdatePlayerData(authenticator.PlayerID, playerData);
    }
    public async Task UpdatePlayerData(string playerID, LobbyOptions playerData) {
        await LobbyTask(Task.Run(async () => {
            var options = new UpdatePlayerOptions();
            var newData = new Dictionary<string, PlayerDataObject>();
            if (playerData.playerData != null) foreach(var dataField in playerData.playerData){
                if(dataField == null) continue;
				newData.Add(dataField.Item1, new PlayerDataObject(dataField.Item2, dataField.Item3));
			}
			options.Data = newData;

			// The returned lobby replaces the cache, as in UpdateLobbyData.
			lobby = await LobbyService.Instance.UpdatePlayerAsync(LobbyID, playerID, options);
        }));
    }

    public async Task KickPlayer(string playerID) {
        await LobbyTask(Task.Run(async () => {
            await LobbyService.Instance.RemovePlayerAsync(LobbyID, playerID);
        }));
    }
    /// <summary>
    /// Does nothing outside a lobby. An index that fails the IsBetween check against -1 and the
    /// player count is ignored before the list lookup.
    /// </summary>
    public Task KickPlayer(int playerIndex) {
        if (!InLobby) return Task.CompletedTask;

        if (!playerIndex.IsBetween(-1, lobby.Players.Count)) return Task.CompletedTask;

        return KickPlayer(lobby.Players[playerIndex].Id);
    }
    
    public async Task ChangeLobbyHost(string playerID) {
        if (!InLobby) return;

        // Handing the host role to the signed-in player is skipped with no request.
        if (playerID == authenticator.PlayerID) return;

        // Sends only hostID through UpdateLobbyData, which still also sends isPrivate and an empty
        // data dictionary.
        await UpdateLobbyData(new LobbyOptions{ hostID = playerID });
    }

    public Task ChangeLobbyHost(int playerIndex) {
        if (!InLobby) return Task.CompletedTask;

        if (!playerIndex.IsBetween(-1, lobby.Players.Count)) return Task.CompletedTask;

        return ChangeLobbyHost(lobby.Players[playerIndex].Id);
    }

    public async Task DeleteLobby() {
        await LobbyTask(Task.Run(async () => {
            await LobbyService.Instance.DeleteLobbyAsync(LobbyID);
        }));
    }

    /// <summary>
    /// False whenever there is no lobby, so the host-only branches never read a null lobby.
    /// </summary>
    public bool IsLobbyHost => InLobby && lobby.HostId == authenticator.PlayerID;

    [ContextMenu("Start Game")]
    public async void StartNewGame() {
        await StartGame();
    }

    public async Task StartGame() {
        // Only the host creates the relay. Other members get its code later through
        // OnLobbyRefresh.
        if (IsLobbyHost) {
            await TestRelay.Instance().CreateNewRelay(new RelayOptions(){maxConnections = 6});
            string id = TestRelay.Instance().JoinCode;
            // Stores the relay code as member-visible lobby data in index slot S1, under the key
            // OnLobbyRefresh looks for.
            await UpdateLobbyData(new LobbyOptions(){lobbyData = new List<LobbyDataField>(){new("JoinCode", DataObject.VisibilityOptions.Member, id, DataObject.IndexOptions.S1)}});
            // Runs after the update is awaited, so the code is already in the lobby data when the
            // host's canvas hides.
            OnGameStart();
        }
    }

    public async void QuickJoin() {
        await QuickJoinLobby();
    }
    public async void JoinLobby(InputField code) {
        // A missing InputField reference is ignored instead of throwing on .text.
        if (code == null) return;
        await JoinLobbyWithCode(code.text);
    }

    #region Callbacks
    protected override void OnLobbyJoined(string lobbyID) {
        // Unity UI must be changed on the main thread, so the room code text is queued through the
        // dispatcher.
        UnityMainThreadDispatcher.Instance().Enqueue(() => RoomCode.text = lobby.LobbyCode);
    }
    protected override async void OnLobbyRefresh() {
        await LobbyTask(new System.Func<Task>(async() => {
            // The host skips this, because it already joined when it created the relay in
            // StartGame.
            if (!IsLobbyHost && lobbyInfo.lobbyData.Select(x => x.Item1).Contains("JoinCode")){
                // The Contains check above means FirstOrDefault finds an entry here, so Item3 is
                // the stored join code.
                var code = lobbyInfo.lobbyData.Where(x => x.Item1 == "JoinCode").FirstOrDefault().Item3;
                await TestRelay.Instance().JoinRelay(code);
                // Clears the cached lobby after joining the relay, so InLobby and IsLobbyHost read
                // as not in a lobby from then on.
                lobby = null;
				OnGameStart();
			}
        })());
    }
    #endregion

    #region Events
    protected virtual void OnGameStart() {
        // Called by the host from StartGame and by each other member from OnLobbyRefresh.
        FindObjectOfType<CardGame>().LogServerRpc("Joined Game");
        LobbyCanvas.enabled = false;
    }
    #endregion

    #region Sub structs
    [System.Serializable]
    public class PlayerDataField : SerializedTuple<string, PlayerDataObject.VisibilityOptions, string> {
		public PlayerDataField(string fieldName, PlayerDataObject.VisibilityOptions visibility, string data) : base(fieldName, visibility, data) { }
	}
    [System.Serializable]
    public class LobbyDataField : SerializedTuple<string, DataObject.VisibilityOptions, string, DataObject.IndexOptions> {
        public LobbyDataField(string fieldName, DataObject.VisibilityOptions visibility, string data, DataObject.IndexOptions index) : base(fieldName, visibility, data, index) { }
    }

    [System.Serializable]
    public struct LobbyOptions {
        [SerializeField] int Count;
		[SerializeField] string HostID;
        [SerializeField] string LobbyName;
        [SerializeField] int MaxPlayers;
        [SerializeField] int AvailableSlots;
        [SerializeField] bool IsPrivate;
        [SerializeField] string Password;
        [SerializeField] OrderLobbyBy OrderBy;
        [SerializeField] SortOrder SortOrder;
        [SerializeField] List<LobbyDataField> LobbyData;
        [SerializeField] List<PlayerDataField> PlayerData;

        public int count {set { Count = value; } readonly get { return Count; }}
        public string hostID {set { HostID = value; } readonly get { return HostID; }}
        public string lobbyName {set { LobbyName = value; } readonly get { return LobbyName; }}
		public int maxPlayers { get { return MaxPlayers; } set { MaxPlayers = value; } }
		public int availableSlots {set { AvailableSlots = value; } readonly get { return AvailableSlots; }}
        public bool isPrivate { set { IsPrivate = value; } readonly get { return IsPrivate; } }
        public string password { set { Password = value; } readonly get { return Password; } }
		public OrderLobbyBy orderBy { set { OrderBy = value; } readonly get { return OrderBy; } }
		public SortOrder sortOrder { set { SortOrder = value; } readonly get { return SortOrder; } }
        public List<LobbyDataField> lobbyData { set { LobbyData = value; } readonly get { return LobbyData; } }
        public List<PlayerDataField> playerData { set { PlayerData = value; } readonly get { return PlayerData; } }
	}
    #endregion
    public enum OrderLobbyBy { DateCreated, Name, ID, MaxPlayers, DateUpdated }
    /// <summary>
    /// Descending comes first, so it is the default value.
    /// </summary>
    public enum SortOrder { Descending, Ascending }
}

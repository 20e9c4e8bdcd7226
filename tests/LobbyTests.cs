/*
 * Plays the scene's sign-in, lobby and relay flow against the services, often with a second player
 * acting directly through the service APIs, then runs frames until the scene's refreshed state or
 * its log shows the result. Handlers added to static or shared events are removed within the same
 * test so later tests don't count them.
 */
using System.Collections.Generic;
using System.Reflection;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Xunit;

public class LobbyTests : Play
{
    /// <summary>
    /// Reads the private lobbyInfo field of the scene's lobby by reflection, to watch its name and
    /// free slots change after service-side updates.
    /// </summary>
    TestLobby.LobbyOptions Info =>
        (TestLobby.LobbyOptions)typeof(LobbyBase<TestLobby>).GetField("lobbyInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene.Lobby);

    /// <summary>
    /// Creates a two-player lobby as the scene's player, joins it by code as another signed-in
    /// player, waits until the scene's copy shows no free slot, and returns that other player's id.
    /// </summary>
    string HostsLobbyWithOtherPlayer()
    {
        SignedIn();
        Press("create");
        RunUntil(() => scene.Lobby.InLobby);
        string other = SignInAsOther();
        LobbyService.Instance.JoinLobbyByCodeAsync(scene.Lobby.LobbyCode).Wait();
        RunUntil(() => Info.availableSlots == 0);
        return other;
    }

    [Fact]
    public void SignIn_EachProvider_AndLogOutDropsTheLobby()
    {
        int initialized = 0, signedIn = 0, signedOut = 0;
        Authenticator auth = Authenticator.Instance();
        // Handlers are kept in variables so the very same delegates can be removed at the end.
        Core.VoidCallback onInitialized = () => initialized++, onSignIn = () => signedIn++, onSignOut = () => signedOut++;
        auth.OnInitialized += onInitialized;
        auth.OnSignIn += onSignIn;
        auth.OnSignOut += onSignOut;

        SignedIn();
        Assert.Contains("Signed in as " + auth.PlayerID, Log);
        Press("create");
        RunUntil(() => scene.Lobby.InLobby);
        Press("logout");

        Assert.Contains("Logged out!", Log);
        Assert.False(auth.SignedIn);
        Assert.False(scene.Lobby.InLobby);
        foreach (var connect in new System.Func<System.Threading.Tasks.Task>[]
        {
            () => auth.ConnectWithApple("token", null),
            () => auth.ConnectWithAppleGameCenter("signature", default, null),
            () => auth.ConnectWithFacebook("token", null),
            () => auth.ConnectWithGoogle("token", null),
            () => auth.ConnectWithGooglePlay("code", null),
            () => auth.ConnectWithOculus(default, null),
            () => auth.ConnectWithOpenID("token", default, null),
            () => auth.ConnectWithSteam("ticket", null),
            () => auth.ConnectWithUnity("token", null),
        })
        {
            Await(connect());
            // Each provider must sign the authentication service in as the player the
            // authenticator reports.
            Assert.Equal(auth.PlayerID, Unity.Services.Authentication.AuthenticationService.Instance.PlayerId);
            auth.LogOut();
        }
        auth.OnInitialized -= onInitialized;
        auth.OnSignIn -= onSignIn;
        auth.OnSignOut -= onSignOut;

        // One initialization; ten sign-ins, the scene's first one plus nine providers; ten
        // sign-outs, the logout button plus nine LogOut calls.
        Assert.Equal((1, 10, 10), (initialized, signedIn, signedOut));
    }

    [Fact]
    public void Create_LogsTheLobbyAndShowsItsRoomCode()
    {
        SignedIn();
        Press("create");
        RunUntil(() => scene.RoomCode.text != null);

        Assert.Contains($"[Lobby | {scene.Lobby.LobbyID} (production)]: 'Test lobby' was created with max players: 2.", Log);
        Assert.Equal(scene.Lobby.LobbyCode, scene.RoomCode.text);
    }

    [Fact]
    public void Join_WithCode_AfterAWrongCodeJoinedNothing()
    {
        // The other player's lobby exists before the scene's player signs in, so only the typed
        // code decides what gets joined.
        Lobby other = OtherPlayerCreates();
        string joined = null;
        Core.StringCallback onJoined = id => joined = id;
        TestLobby.OnJoinedLobby += onJoined;
        SignedIn();

        // A code matching no lobby must log the error and leave the scene outside any lobby.
        Press("join NOCODE");
        RunUntil(() => Log.Contains("Error: Lobby not found."));
        Assert.False(scene.Lobby.InLobby);
        JoinedWith("join " + other.LobbyCode);
        RunUntil(() => scene.RoomCode.text != null);
        TestLobby.OnJoinedLobby -= onJoined;

        Assert.Contains($"[Lobby | {other.Id} (production)]: Joined lobby.", Log);
        Assert.Equal(other.Id, joined);
        Assert.Equal(other.LobbyCode, scene.RoomCode.text);
        Assert.Equal(2, Service(other.Id).Players.Count);
    }

    [Fact]
    public void JoinById_WithAWrongPassword_JoinsNothing()
    {
        Lobby other = OtherPlayerCreates("secret");
        SignedIn();

        // Joining by id with a wrong password must fail with its error; the right password then
        // joins.
        Await(scene.Lobby.JoinLobby(other.Id, "guess"));
        Assert.Contains("Error: Incorrect password.", Log);
        Assert.False(scene.Lobby.InLobby);
        Await(scene.Lobby.JoinLobby(other.Id, "secret"));

        Assert.Equal(other.Id, scene.Lobby.LobbyID);
    }

    [Fact]
    public void QuickJoin_JoinsAnOpenLobby()
    {
        // Clearing every lobby first makes the other player's lobby the only one quick join can
        // find.
        DeleteAllLobbies();
        Lobby other = OtherPlayerCreates();
        SignedIn();

        JoinedWith("quickjoin");

        Assert.Equal(other.Id, scene.Lobby.LobbyID);
    }

    [Fact]
    public void QuickJoin_WithNoneOpen_LogsTheError()
    {
        DeleteAllLobbies();
        SignedIn();

        Press("quickjoin");

        RunUntil(() => Log.Contains("Error: No lobby to quick join."));
        Assert.False(scene.Lobby.InLobby);
    }

    [Fact]
    public void Manage_DataHostKickAndDelete_FollowedOnRefresh()
    {
        SignedIn();
        // Player and lobby data given at creation must reach the service's lobby.
        Await(scene.Lobby.CreateNewLobby(new TestLobby.LobbyOptions
        {
            playerData = new() { new("Deck", PlayerDataObject.VisibilityOptions.Member, "red") },
            lobbyData = new() { new("Mode", DataObject.VisibilityOptions.Public, "classic", DataObject.IndexOptions.S2) }
        }));
        string id = scene.Lobby.LobbyID;
        Assert.Equal("red", Service(id).Players[0].Data["Deck"].Value);
        Assert.Equal("classic", Service(id).Data["Mode"].Value);

        // Both updates show on the service at once; the scene's own copy is then awaited until a
        // refresh carries the new name.
        Await(scene.Lobby.UpdateLobbyData(new TestLobby.LobbyOptions { lobbyName = "Renamed" }));
        Await(scene.Lobby.UpdatePlayerData(new TestLobby.LobbyOptions { playerData = new() { new("Deck", PlayerDataObject.VisibilityOptions.Member, "blue") } }));
        Assert.Equal(("Renamed", "classic", "blue"), (Service(id).Name, Service(id).Data["Mode"].Value, Service(id).Players[0].Data["Deck"].Value));
        RunUntil(() => Info.lobbyName == "Renamed");

        string other = SignInAsOther();
        LobbyService.Instance.JoinLobbyByIdAsync(id).Wait();
        RunUntil(() => Info.availableSlots == 0);
        // Index 1 is the second player, the one that joined by id, so the service host becomes
        // that player and the scene's side stops being host.
        Await(scene.Lobby.ChangeLobbyHost(1));
        Assert.Equal(other, Service(id).HostId);
        RunUntil(() => !scene.Lobby.IsLobbyHost);
        Await(scene.Lobby.KickPlayer(1));
        Assert.Single(Service(id).Players);

        // A deleted lobby must no longer appear in the service's query results.
        Await(scene.Lobby.DeleteLobby());
        Assert.Empty(LobbyService.Instance.QueryLobbiesAsync().Result.Results.FindAll(l => l.Id == id));
    }

    [Fact]
    public void KickAndChangeHost_OutOfRangeOrOwnId_ChangeNothing()
    {
        HostsLobbyWithOtherPlayer();
        string id = scene.Lobby.LobbyID;

        // With two players only indices 0 and 1 exist, so 2 and -1 are out of range; passing the
        // host's own id must also change nothing, leaving both players and the host as they were.
        Await(scene.Lobby.KickPlayer(2));
        Await(scene.Lobby.KickPlayer(-1));
        Await(scene.Lobby.ChangeLobbyHost(2));
        Await(scene.Lobby.ChangeLobbyHost(-1));
        Await(scene.Lobby.ChangeLobbyHost(Authenticator.Instance().PlayerID));

        Assert.Equal(2, Service(id).Players.Count);
        Assert.Equal(Authenticator.Instance().PlayerID, Service(id).HostId);
    }

    [Fact]
    public void Leave_TakesThePlayerOutOfTheLobby()
    {
        string other = HostsLobbyWithOtherPlayer();
        string id = scene.Lobby.LobbyID;
        int left = 0;
        Core.VoidCallback onLeft = () => left++;
        TestLobby.OnLobbyLeft += onLeft;

        Press("leave");
        RunUntil(() => !scene.Lobby.InLobby);
        TestLobby.OnLobbyLeft -= onLeft;
        // Keeps frames running for 1.5 seconds after leaving, so errors from later frames land in
        // the log before it is checked.
        System.DateTime refreshed = System.DateTime.Now.AddSeconds(1.5);
        RunUntil(() => System.DateTime.Now > refreshed);

        Assert.Equal(1, left);
        Assert.DoesNotContain("Error", Log);
        Assert.Equal(new[] { other }, Service(id).Players.ConvertAll(p => p.Id));
    }

    [Fact]
    public void StartGame_AsHost_HostsThroughARelay()
    {
        SignedIn();
        Press("create");
        RunUntil(() => scene.Lobby.InLobby);

        // Starting as host must put the relay join code in the lobby data under JoinCode, give the
        // transport DTLS relay data and host the game.
        Press("start");
        RunUntil(() => !scene.LobbyCanvas.enabled);

        Assert.Equal(TestRelay.Instance().JoinCode, Service(scene.Lobby.LobbyID).Data["JoinCode"].Value);
        Assert.Equal("dtls", NetworkManager.Singleton.GetComponent<UnityTransport>().RelayServerData.ConnectionType);
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Contains("Joined Game", Log);
    }

    [Fact]
    public void StartedGame_NonHostJoinsOnRefresh()
    {
        Lobby other = OtherPlayerCreates();
        SignedIn();
        JoinedWith("join " + other.LobbyCode);
        // A separate server-only manager stands in for the other player's game, so the scene's
        // client has a host to reach.
        var otherHost = new UnityEngine.GameObject("OtherHost").AddComponent<NetworkManager>();
        otherHost.StartServer();
        int joinedOn = 0;
        otherHost.OnClientConnectedCallback += _ => joinedOn = System.Environment.CurrentManagedThreadId;

        // The other player publishes a relay join code in its lobby data; the scene must pick it
        // up on refresh and join as a client.
        var allocation = RelayService.Instance.CreateAllocationAsync(2).Result;
        string joinCode = RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId).Result;
        LobbyService.Instance.UpdateLobbyAsync(other.Id, new UpdateLobbyOptions
        {
            Data = new Dictionary<string, DataObject> { ["JoinCode"] = new DataObject(DataObject.VisibilityOptions.Member, joinCode) }
        }).Wait();
        RunUntil(() => !scene.LobbyCanvas.enabled);

        Assert.Contains("Joined relay with join code: " + joinCode, Log);
        Assert.True(NetworkManager.Singleton.IsClient);
        Assert.False(NetworkManager.Singleton.IsServer);
        // The stub raises the server's connect callback on the thread calling StartClient, so
        // equal thread ids show the scene started its client on the thread running the frames, not
        // on a task's thread.
        Assert.Equal(System.Environment.CurrentManagedThreadId, joinedOn);
    }

    [Fact]
    public void JoinRelay_WithAnUnknownCode_LogsTheErrorAndStartsNothing()
    {
        // An unknown join code must log the error and leave no client started.
        Await(TestRelay.Instance().JoinRelay("NOCODE"));

        Assert.Contains("Error: Join code not found.", Log);
        Assert.False(NetworkManager.Singleton.IsClient);
    }
}

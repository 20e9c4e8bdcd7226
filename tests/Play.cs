/*
 * Each test builds a new Scene with console output redirected into a string log; helpers press a
 * button and run one frame, or keep running frames until a condition holds or a task ends. Tests
 * run one at a time because they share the console and static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the game's scene as scene/ does, with its log, and plays a second player through the services.
public abstract class Play : IDisposable
{
    /// <summary>
    /// Kept so Dispose can restore the console.
    /// </summary>
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();
    protected readonly Scene scene;

    protected Play()
    {
        // Synchronized so writes from several threads don't interleave within the log.
        Console.SetOut(TextWriter.Synchronized(log));
        // Resets CardGame's private static Clients, which would otherwise carry over from an
        // earlier test.
        typeof(CardGame).GetField("Clients", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        scene = new Scene();
    }

    protected string Log => log.ToString();

    protected void Press(string button)
    {
        scene.Press(button);
        scene.Frame();
    }

    protected void RunUntil(Func<bool> condition)
    {
        // Polls every 10 ms for up to 5 seconds, running one frame per check, and fails with the
        // whole log on timeout.
        for (DateTime end = DateTime.Now.AddSeconds(5); !condition(); Thread.Sleep(10))
        {
            Assert.True(DateTime.Now < end, "Timed out. Log:\n" + Log);
            scene.Frame();
        }
    }

    protected void Await(Task task)
    {
        RunUntil(() => task.IsCompleted);
        // Rethrows the task's own exception, if any, rather than an AggregateException.
        task.GetAwaiter().GetResult();
    }

    protected void SignedIn() => RunUntil(() => Authenticator.Instance().SignedIn);

    protected void JoinedWith(string button)
    {
        Press(button);
        RunUntil(() => scene.Lobby.InLobby);
    }

    protected static Lobby Service(string lobbyId) => LobbyService.Instance.GetLobbyAsync(lobbyId).Result;

    protected static string SignInAsOther()
    {
        AuthenticationService.Instance.SignInAnonymouslyAsync().Wait();
        return AuthenticationService.Instance.PlayerId;
    }

    protected static Lobby OtherPlayerCreates(string password = null)
    {
        SignInAsOther();
        Lobby lobby = LobbyService.Instance.CreateLobbyAsync("Other lobby", 2).Result;
        // The password is set by a second call after creation.
        return LobbyService.Instance.UpdateLobbyAsync(lobby.Id, new UpdateLobbyOptions { Password = password }).Result;
    }

    protected static void DeleteAllLobbies()
    {
        foreach (Lobby lobby in LobbyService.Instance.QueryLobbiesAsync().Result.Results)
            LobbyService.Instance.DeleteLobbyAsync(lobby.Id).Wait();
    }

    public void Dispose()
    {
        scene.Dispose();
        Console.SetOut(console);
    }
}

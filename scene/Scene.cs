/*
 * Puts a network manager, a card game and a lobby on GameObjects that start inactive, fills their
 * private fields by reflection, then activates them all at once so each wakes with its references
 * set. Frame runs queued continuations on a single-threaded synchronization context, sends Start
 * once to each newly seen object and Update to every object. Press maps console words onto the
 * public calls the buttons make, and Screen renders the room code, canvas state, deck label and
 * the card views under the bin as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using BoardgameToolkit.Cards;
using Helpers.Extensions;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;

// Does the Unity player's part for the game's scene, which is not shipped: builds it in code,
// runs its frames and presses its buttons.
public class Scene : IDisposable
{
    readonly FrameContext context = new FrameContext();
    readonly HashSet<GameObject> started = new HashSet<GameObject>();
    DateTime lastFrame = DateTime.Now;

    public NetCodeManager Network { get; }
    public TestLobby Lobby { get; }
    public CardDeckObject Deck { get; }
    public Transform Bin { get; }
    public Text DeckLabel { get; }
    public Text RoomCode { get; }
    public InputField CodeInput { get; }
    public Canvas LobbyCanvas { get; }

    public Scene()
    {
        // Set before building, so any await started while components wake posts its continuation
        // to context and resumes during Frame on this thread.
        SynchronizationContext.SetSynchronizationContext(context);

        // Under Unity's rules, components added to an inactive object do not wake until it is
        // activated, which here happens only after every field is set.
        var manager = Inactive("NetworkManager");
        manager.AddComponent<NetworkManager>();
        manager.AddComponent<UnityTransport>();
        Network = manager.AddComponent<NetCodeManager>();

        var variables = Inactive("NetworkVariables");
        variables.AddComponent<NetworkObject>();
        variables.AddComponent<NetworkVariables>();

        var cardView = new GameObject("CardView");
        new GameObject("Icon").AddComponent<Image>().transform.parent = cardView.transform;
        new GameObject("Text").AddComponent<Text>().transform.parent = cardView.transform;
        Bin = new GameObject("Bin").transform;
        DeckLabel = new GameObject("DeckLabel").AddComponent<Text>();
        Deck = ScriptableObject.CreateInstance<CardDeckObject>();

        var game = Inactive("CardGame");
        game.AddComponent<NetworkObject>();
        var cardGame = game.AddComponent<CardGame>();
        // Set reaches non-public fields by name, so a renamed field fails here at runtime rather
        // than at compile time.
        Set(cardGame, "Deck", Deck);
        // One sprite per Suit value, named after it and in enum order, so Screen can print a card
        // icon's sprite name as its suit.
        Set(cardGame, "SuitIcons", Enum.GetNames(typeof(Suit)).Select(suit => new Sprite { name = suit }).ToArray());
        Set(cardGame, "bin", Bin);
        Set(cardGame, "cardView", cardView);
        Set(cardGame, "numCardsLabel", DeckLabel);

        RoomCode = new GameObject("RoomCode").AddComponent<Text>();
        CodeInput = new GameObject("CodeInput").AddComponent<InputField>();
        LobbyCanvas = new GameObject("LobbyCanvas").AddComponent<Canvas>();
        var lobby = Inactive("Lobby");
        Lobby = lobby.AddComponent<TestLobby>();
        Set(Lobby, "RoomCode", RoomCode);
        Lobby.LobbyCanvas = LobbyCanvas;
        lobby.AddComponent<TestRelay>();
        lobby.AddComponent<UnityMainThreadDispatcher>();

        foreach (var gameObject in new[] { manager, variables, game, lobby })
            gameObject.SetActive(true);
    }

    public CardGame Game => UnityEngine.Object.FindObjectOfType<CardGame>();

    public void Press(string line)
    {
        // Splitting into at most two parts keeps everything after the first word as the argument:
        // "join ABC123" gives "join" and "ABC123", while a bare "join" gives one word, so the
        // field's text is set to null.
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "host": Network.StartHost(); break;
            case "server": Network.StartServer(); break;
            case "client": Network.StartClient(); break;
            case "disconnect": Network.Disconnect(); break;
            case "shuffle": Game.ShuffleServerRpc(); break;
            case "draw": Game.DrawServerRpc(); break;
            case "cardtest": new GameObject("CardTest").AddComponent<CardTest>(); break;
            // Posted rather than awaited here, so Connect starts inside Frame and its awaits
            // resume on the main loop through context.
            case "login": context.Post(async _ => await Authenticator.Instance().Connect(), null); break;
            case "logout": Authenticator.Instance().LogOut(); break;
            case "create": Lobby.CreateLobby(); break;
            case "join":
                // JoinLobby is given the input field, not the string, so its text must be set
                // first.
                CodeInput.text = words.ElementAtOrDefault(1);
                Lobby.JoinLobby(CodeInput);
                break;
            case "quickjoin": Lobby.QuickJoin(); break;
            case "start": Lobby.StartNewGame(); break;
            case "leave": Lobby.LeaveLobby(); break;
            // Unknown words land here, and so does a line of only spaces, whose split is empty.
            default: Debug.LogWarning($"No button '{line}'."); break;
        }
    }

    public void Frame()
    {
        // SynchronizationContext.Current is per thread, so it is set again on every entry point
        // that runs game code.
        SynchronizationContext.SetSynchronizationContext(context);
        DateTime now = DateTime.Now;
        // Wall-clock seconds since the previous Frame; the first frame measures from construction,
        // so setup time counts toward it.
        Time.deltaTime = (float)(now - lastFrame).TotalSeconds;
        lastFrame = now;
        context.Run();
        // Snapshot taken once, so objects created during Start or Update get their Start on the
        // next frame; started.Add is true only the first time, so each object gets Start once.
        GameObject[] active = UnityEngine.Object.FindObjectsOfType<GameObject>();
        foreach (var gameObject in active.Where(started.Add))
            gameObject.SendMessage("Start");
        foreach (var gameObject in active)
            gameObject.SendMessage("Update");
    }

    public string Screen()
    {
        var views = Bin.Cast<Transform>().Select(view => $"{view.gameObject.Find<Image>("Icon").sprite.name} {view.gameObject.Find<Text>("Text").text}");
        // Chunk(13) prints 13 card views per row, so 52 views make four rows.
        return $"Room code: {RoomCode.text} | Lobby canvas: {(LobbyCanvas.enabled ? "shown" : "hidden")}\n{DeckLabel.text}\n"
            + string.Join("\n", views.Chunk(13).Select(row => string.Join(", ", row)));
    }

    public void Dispose()
    {
        SynchronizationContext.SetSynchronizationContext(context);
        // Only roots are taken, since each carries its children, and all of them are deactivated
        // before any is destroyed.
        var roots = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(o => o.transform.parent == null).Reverse().ToList();
        roots.ForEach(root => root.SetActive(false));
        roots.ForEach(UnityEngine.Object.Destroy);
    }

    static GameObject Inactive(string name)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// A name that is not found makes GetField return null, so SetValue throws
    /// NullReferenceException; private fields declared on a base class are not found.
    /// </summary>
    static void Set(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);

    /// <summary>
    /// Queues posted work for Run instead of the thread pool; Send is not overridden, so the base
    /// class runs it at once on the caller's thread.
    /// </summary>
    class FrameContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            // Locked because continuations can post from other threads, such as one resuming after
            // a timer.
            lock (posted) posted.Enqueue((callback, state));
        }

        public void Run()
        {
            int count;
            // The count is read first, so callbacks posted while the batch runs wait for the next
            // Frame, and an await loop cannot keep one frame running forever.
            lock (posted) count = posted.Count;
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback callback, object state) next;
                lock (posted) next = posted.Dequeue();
                try
                {
                    next.callback(next.state);
                }
                catch (Exception e)
                {
                    // A failing callback is logged, and the rest of the batch still runs.
                    Debug.LogError(e);
                }
            }
        }
    }
}

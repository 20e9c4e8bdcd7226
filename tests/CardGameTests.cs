/*
 * Drives the card scene through its buttons and checks the host's deck against its copy in the
 * network data, the card views under the bin and the deck label, then covers a second in-process
 * peer, server and client roles, disconnect, the console card test and card equality.
 */
using System.Collections.Generic;
using System.Linq;
using BoardgameToolkit.Cards;
using Helpers.Extensions;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CardGameTests : Play
{
    /// <summary>
    /// Reference order: a freshly built standard deck, which the host's unshuffled deck must equal
    /// card for card.
    /// </summary>
    static readonly IEnumerable<ICard> standardDeck = new CardDeck_JSON().BuildStandardDeck();

    /// <summary>
    /// The deck as held in the shared game data, cast so it compares as a sequence of cards.
    /// </summary>
    IEnumerable<ICard> NetworkDeck => (IEnumerable<ICard>)NetworkVariables.Singelton.GameData.Value.Deck;

    int Views => scene.Bin.Cast<Transform>().Count();

    [Fact]
    public void Host_BuildsStandardDeckForItsOwnClient()
    {
        Press("host");

        Assert.True(scene.Game.IsServer);
        Assert.Equal(standardDeck, scene.Deck);
    }

    [Fact]
    public void Shuffle_KeepsTheCards_SyncsTheNetworkData_ShowsEachCard()
    {
        Press("host");
        Press("shuffle");

        Assert.NotEqual(standardDeck, scene.Deck);
        // Sorting both sides by hash code compares them as collections, so the shuffle may only
        // reorder; this relies on equal cards hashing alike.
        Assert.Equal(standardDeck.OrderBy(c => c.GetHashCode()), scene.Deck.OrderBy(c => c.GetHashCode()));
        // The serialized deck in the network data must be exactly the JSON that JsonUtility gives
        // for the game's deck.
        Assert.Equal(JsonUtility.ToJson(GameData.Deck), NetworkVariables.Singelton.GameData.Value.deck.ToString());
        Assert.Equal(scene.Deck, NetworkDeck);
        Assert.Equal("Deck Size: 52", scene.DeckLabel.text);
        Assert.Equal(52, Views);
        GameObject firstView = scene.Bin.Cast<Transform>().First().gameObject;
        // The first view shows the first card: its Icon sprite is named after the suit and its
        // Text holds the face.
        Assert.Equal(scene.Deck.First().GetSuit().ToString(), firstView.Find<Image>("Icon").sprite.name);
        Assert.Equal(scene.Deck.First().GetFace().ToString(), firstView.Find<Text>("Text").text);
    }

    [Fact]
    public void Draw_TakesOneCard_AndAnEmptyDeckDrawsNothing()
    {
        Press("host");
        Press("shuffle");
        Press("draw");

        Assert.Equal("Deck Size: 51", scene.DeckLabel.text);
        Assert.Equal(51, Views);
        Assert.Equal(51, NetworkDeck.Count());

        // Only the local deck is emptied: drawing must then do nothing, leave the network copy at
        // 51 cards and log no error.
        scene.Deck.ClearDeck();
        Press("draw");

        Assert.Equal(0, scene.Deck.DeckSize);
        Assert.Equal(51, NetworkDeck.Count());
        Assert.DoesNotContain("Error", Log);
    }

    [Fact]
    public void SecondPlayer_RebuildsTheHostsDeckFromTheNetworkData()
    {
        Press("host");
        Press("shuffle");
        // Keeps the shuffled order, then empties the local deck so the later match can only come
        // from the network data.
        List<ICard> shuffled = scene.Deck.ToList();
        scene.Deck.ClearDeck();

        var peer = new GameObject("Peer").AddComponent<NetworkManager>();
        // The stub host numbers joining clients from 1, so this first peer gets id 1.
        Assert.True(peer.StartClient());

        Assert.Equal(1ul, peer.LocalClientId);
        Assert.Contains("Creating deck from server data.", Log);
        Assert.Equal(shuffled, scene.Deck);
        Assert.Equal("Deck Size: 52", scene.DeckLabel.text);
        Assert.Equal(52, Views);
    }

    [Fact]
    public void Server_SpawnsAndWaitsForClients_ClientStarts()
    {
        Press("server");

        Assert.True(scene.Game.IsServer);
        Assert.False(NetworkManager.Singleton.IsClient);
        Assert.Equal(0, scene.Deck.DeckSize);
        new GameObject("Peer").AddComponent<NetworkManager>().StartClient();
        Assert.Contains("Client with ID: 1 joined.", Log);

        Press("disconnect");
        Press("client");

        Assert.True(NetworkManager.Singleton.IsClient);
        Assert.False(NetworkManager.Singleton.IsServer);

        Press("disconnect");

        Assert.False(NetworkManager.Singleton.IsClient);
    }

    [Fact]
    public void Disconnect_ClearsTheDeck_AndLeavesAFreshCardGame()
    {
        CardGame original = scene.Game;
        Press("host");
        Press("shuffle");
        Press("disconnect");

        Assert.False(NetworkManager.Singleton.IsServer);
        Assert.Equal("Deck Size: 0", scene.DeckLabel.text);
        Assert.Equal(0, Views);
        // Disconnect leaves exactly one CardGame, and it is not the one the test started with.
        Assert.NotSame(original, Assert.Single(Object.FindObjectsOfType<CardGame>()));

        Press("host");

        Assert.Equal(standardDeck, scene.Deck);
    }

    [Fact]
    public void CardTest_LogsPlayerDeckSizesCardAndEqualities()
    {
        Press("cardtest");

        string[] lines = Log.Split('\n').Select(line => line.Trim()).ToArray();
        int player = System.Array.FindIndex(lines, line => line.StartsWith("{\"Name\":\"Jordan\",\"Color\":1,"));
        Assert.Equal(5, lines[player].Split("\"face\"").Length - 1);
        Assert.Equal(47, lines[player + 1].Split("\"face\"").Length - 1);
        Assert.Equal(new[] { "5", "47" }, lines[(player + 2)..(player + 4)]);
        Assert.Matches("^(Ace|Two|Three|Four|Five|Six|Seven|Eight|Nine|Ten|Jack|Queen|King) of (Clubs|Diamonds|Hearts|Spades)$", lines[player + 4]);
        Assert.All(lines[(player + 5)..(player + 10)], result => Assert.Equal("True", result));
    }

    [Fact]
    public void Cards_DifferInSuitOrFace_AreNotEqual()
    {
        // A card differing from the ace of clubs in suit, in face, or in both must compare unequal
        // through !=, == and Equals.
        ICard aceOfClubs = new Card(Suit.Clubs, Face.Ace);

        Assert.True(new Card(Suit.Hearts, Face.Ace) != aceOfClubs);
        Assert.False(new Card(Suit.Clubs, Face.Two) == aceOfClubs);
        Assert.False(aceOfClubs.Equals(new Card(Suit.Spades, Face.King)));
    }
}

/*
 * Holds the shared deck as JSON inside a network-serializable struct, and keeps a static copy that
 * mirrors it. Setting GameData.Deck copies the cards into a new CardDeck_JSON. On the server only,
 * it then replaces the network variable's value so that clients receive it.
 */
using System;
using System.Collections.Generic;
using BoardgameToolkit.Cards;
using BoardgameToolkit.Player;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

[Serializable]
public struct NetworkGameData : INetworkSerializable
{
    [SerializeField] public FixedString4096Bytes deck;
    /// <summary>
    /// The JSON is parsed on every read, so each get returns a new deck object; the serialized JSON
    /// must fit in the fixed string's 4096-byte storage.
    /// </summary>
    public IDeck Deck { get => JsonUtility.FromJson<CardDeck_JSON>(deck.ToString()); set => deck = JsonUtility.ToJson(value); }
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref deck);
    }
}

public class GameData : Core.StaticSingelton<GameData>
{
    static IDeck deck;
    public static IDeck Deck { get => deck;
        set
        {
            deck = new CardDeck_JSON((IEnumerable<ICard>)value);
            UpdateNetworkData();
        }
    }

    static void UpdateNetworkData()
    {
        if (NetworkManager.Singleton.IsServer)
            NetworkVariables.Singelton.GameData.Value = new()
            {
                Deck = Deck
            };
    }
}

[Serializable]
public class Player : CardPlayerBase<PlayerColors>
{
    public Player() : base() { }
    public Player(ref IDeck Deck, int StartingHandSize) : base(ref Deck, StartingHandSize) { }
}

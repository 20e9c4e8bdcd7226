/*
 * Keeps a card deck in sync between a Netcode server and its clients, and shows the deck as UI. On
 * the server, deck draw and shuffle events copy the deck into GameData, which writes the shared
 * network variable, and also send the deck JSON to clients by RPC. Clients rebuild their local
 * deck from that JSON. Any change of the network variable redraws the card list. Clients ask the
 * server to draw or shuffle through server RPCs that don't require ownership.
 */
using System.Collections.Generic;
using BoardgameToolkit.Cards;
using BoardgameToolkit.Helpers.Extensions;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Helpers.Extensions;

[RequireComponent(typeof(NetworkObject))]
public class CardGame : NetworkBehaviour
{
    [SerializeField] CardDeckObject Deck;
    [SerializeField] Sprite[] SuitIcons;
    [SerializeField] Transform bin;
    [SerializeField] GameObject cardView;

    [SerializeField] Text numCardsLabel;
    /// <summary>
    /// Static, so every CardGame instance shares the joined IDs; it lets repeat connect callbacks
    /// for the same client be ignored.
    /// </summary>
    static HashSet<ulong> Clients;

    ulong id;

    private void OnEnable()
    {
        FindObjectOfType<NetworkVariables>().GameData.OnValueChanged += RefreshUI;
        Deck.OnDrawCard += UpdateNetwork;
        Deck.OnShuffledCards += UpdateNetwork_Shuffle;
    }

    private void OnDisable()
    {
        FindObjectOfType<NetworkVariables>().GameData.OnValueChanged -= RefreshUI;
        Deck.OnDrawCard -= UpdateNetwork;
        Deck.OnShuffledCards -= UpdateNetwork_Shuffle;
    }

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            NetworkManager.Singleton.OnClientConnectedCallback += OnClientJoined;
        }
    }

    public override void OnNetworkDespawn()
    {
        if (IsServer)
        {
            NetworkManager.Singleton.OnClientConnectedCallback -= OnClientJoined;
        }
        Clients?.Clear();
        Deck.ClearDeck();
        RefreshUI();
        // Clones this component's GameObject, which leaves a fresh copy in the scene before this
        // one is destroyed.
        Instantiate(this);
        Destroy(gameObject);
    }

    private void Update()
    {
    }

    void OnClientJoined(ulong ClientID)
    {
        id = ClientID;
        Clients ??= new();
        if (Clients.Contains(ClientID))
            return;
        Clients.Add(ClientID);

        Debug.Log($"Client with ID: {ClientID} joined.");
        LogServerRpc("Is Server: " + NetworkManager.Singleton.IsServer); 
        LogServerRpc("Owner Client ID: " + OwnerClientId);
        // A non-owner who joins triggers InitializeClientRpc, which is sent to every client and
        // loads the deck from the network variable; only the owner's join builds a new standard
        // deck, and only on the server.
        if (OwnerClientId != ClientID)
        { 
            InitializeClientRpc();
            return; 
        }
        
        if(IsServer)
            Deck.BuildStandardDeck();
    }

    void UpdateNetwork_Shuffle(IEnumerable<ICard> x = null)
    {
        Debug.Log("Deck Shuffled");
        GameData.Deck = Deck;
        UpdateClientDeckClientRpc(JsonUtility.ToJson(GameData.Deck));
    }

    void UpdateNetwork(ICard x = null)
    {
        Debug.Log("Card Drawn");
        GameData.Deck = Deck;
        UpdateClientDeckClientRpc(JsonUtility.ToJson(GameData.Deck));
    }

    void RefreshUI(NetworkGameData x, NetworkGameData _) => RefreshUI();
    void RefreshUI()
    {
        LogServerRpc("Refreshing UI");
        bin.ClearChildren();
        foreach (ICard card in Deck)
        {
            GameObject newCard = Instantiate(cardView, bin);
            // The suit's integer value indexes SuitIcons, so the array needs an entry for each
            // suit value.
            newCard.Find<Image>("Icon").sprite = SuitIcons[card.GetSuit().AsInt()];
            newCard.Find<Text>("Text").text = card.GetFace().ToString();
        }
        numCardsLabel.text = "Deck Size: " + Deck.DeckSize;
    }

    [ServerRpc(RequireOwnership = false)]
    public void DrawServerRpc()
    {
        Deck.Draw();
    }

    [ServerRpc(RequireOwnership = false)]
    public void ShuffleServerRpc()
    {
        Deck.ShuffleDeck();
    }

    [ServerRpc]
    public void LogServerRpc(string message)
    {
        Debug.Log(message);
    }

    [ClientRpc]
    void InitializeClientRpc()
    {
        try
        {
            NetworkGameData data = FindObjectOfType<NetworkVariables>().GameData.Value;
            LogServerRpc("Creating deck from server data.");
            LogServerRpc("Deck: " + data.Deck);
            LogServerRpc("Deck Size: " + data.Deck.DeckSize);
            UpdateClientDeck(data.Deck);
        }
        catch (System.Exception e)
        {
            LogServerRpc(e.Message);
        }
    }

    [ClientRpc]
    void UpdateClientDeckClientRpc(string modifedDeck)
    {
        // The server, host included, already holds the deck that produced this JSON, so only pure
        // clients rebuild.
        if (NetworkManager.Singleton.IsServer) return;
        UpdateClientDeck(JsonUtility.FromJson<CardDeck_JSON>(modifedDeck));
    }

    void UpdateClientDeck(IDeck modifedDeck)
    {
        // Init refills the existing deck object, so the draw and shuffle subscriptions made in
        // OnEnable stay attached to it.
        Deck.Init((IEnumerable<ICard>)modifedDeck);
        // On a client this only updates the local copy, because GameData writes the network
        // variable only on the server.
        GameData.Deck = Deck;
        RefreshUI();
    }
}

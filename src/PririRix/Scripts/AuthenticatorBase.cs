/*
 * Connects a persistent singleton in two stages. Connect initializes the backend once, then signs
 * in once, recording the player ID and raising a static event after each stage. Derived classes
 * supply the backend through initialize, signIn and logOut. logOut is handed m_LogOutCallback,
 * which clears the signed-in state when it is invoked.
 */
using UnityEngine;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Core;
using Editor;

public abstract class AuthenticatorBase<Auth> : Core.Singelton<Auth>, IAuthenticator where Auth : AuthenticatorBase<Auth>
{
    [SerializeField, ReadOnly]
    bool                                    m_SignedIn;

    [SerializeField, ReadOnly]
    string                                  playerID;

    [SerializeField, InspectorButton(nameof(Connect)), Space]
    bool                                      m_Login;
    [SerializeField, InspectorButton(nameof(LogOut))]
    bool                                      m_LogOut;

    protected abstract Dictionary<string, string> Environments {get;}

    protected abstract Task initialize();
    protected abstract Task<string> signIn();
    protected abstract void logOut(Action callback);

    protected override void Awake()
    {
        base.Awake();
        DontDestroy = true;
    }

    /// <summary>
    /// Returns "N/A" when no table is supplied or the key is absent, so a missing key never throws.
    /// </summary>
    public string EnvironmentName(string key)
    {
        if (Environments is null || !Environments.ContainsKey(key))
            return "N/A";

        return Environments[key];
    }

    static event VoidCallback m_OnInitialized;
    public event VoidCallback OnInitialized
    {
        // If the singleton exists and is already initialized, a newly added handler runs once
        // immediately as well as being registered.
        add
        {
            m_OnInitialized += value;
            if (Exists() && Instance().Initialized && value != null)
                value();
        }

        remove { m_OnInitialized -= value; }
    }

    static event VoidCallback m_OnSignIn;
    public event VoidCallback OnSignIn
    {
        add
        {
            m_OnSignIn += value;
            if (Exists() && Instance().SignedIn && value != null)
                value();
        }

        remove { m_OnSignIn -= value; }
    }

    public bool Initialized { get; private set; }

    public bool SignedIn { get => m_SignedIn; private set => m_SignedIn = value; }

    public string PlayerID { get => playerID; private set => playerID = value; }

    static event VoidCallback m_OnSignOut;
    public event VoidCallback OnSignOut
    {
        add => m_OnSignOut += value;

        remove => m_OnSignOut -= value;
    }

    /// <summary>
    /// A second call after success does nothing. Each event fires before its flag is set, so
    /// handlers still read false. If initialize or signIn throws, its flag stays false and a later
    /// call retries that stage.
    /// </summary>
    public async Task Connect()
    {
        if (!Initialized)
        {
            await initialize();

            m_OnInitialized?.Invoke();
            Initialized = true;
        }

        if (!SignedIn)
        {
            PlayerID = await signIn();

            Log("Signed in as " + PlayerID);

            m_OnSignIn?.Invoke();
            SignedIn = true;
        }
    }

    /// <summary>
    /// Does nothing unless signed in. State is only reset when the derived logOut invokes
    /// m_LogOutCallback.
    /// </summary>
    public void LogOut()
    {
        if (SignedIn)
            logOut(m_LogOutCallback);
    }

    /// <summary>
    /// Raises OnSignOut before resetting, so handlers still see the old PlayerID and SignedIn as
    /// true.
    /// </summary>
    protected void m_LogOutCallback()
    {
        Log("Logged out!");

        m_OnSignOut?.Invoke();
        SignedIn = false;
        PlayerID = string.Empty;
    }

    protected override void OnDestroy()
    {
        LogOut();
        base.OnDestroy();
    }
}

/*
 * Signs players in through Unity Authentication using one of several identity providers. Connect
 * or a ConnectWith helper stores the provider and its credentials in serialized fields, then runs
 * the base two-stage Connect. signIn later reads those fields to pick the matching
 * AuthenticationService call. Sign-out registers a one-shot SignedOut handler that forwards to the
 * base class's callback.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Helpers;
using Helpers.Extensions;
using Editor;

public abstract class UnityAuthenticator<Auth> : AuthenticatorBase<Auth> where Auth : UnityAuthenticator<Auth>
{
    /// <summary>
    /// Selects the branch taken in signIn. Anonymous needs no credentials.
    /// </summary>
    public enum SigninServices
    {
         Anonymous
        , Apple
        , AppleGameCenter
        , Facebook
        , Google
        , GooglePlay
        , Oculus
        , OpenId
        , Steam
        , Unity
    }

    /// <summary>
    /// Holds credentials for every provider in one value, and only the fields the chosen provider
    /// reads matter. sessionToken carries the token, code or ticket for single-token providers.
    /// Game Center, Oculus and OpenID read their nested structs.
    /// </summary>
    [Serializable]
    public struct UnityAuthenticationOptions
    {
        public struct AppleGameCenter
        {
            public string signature;
            public string teamPlayerID;
            public string publicKeyURL;
            public string salt;
            public ulong timestamp;
        }
        public struct Oculus
        {
            public string nonce;
            public string userID;
        }
        public struct OpenID
        {
            public string providerName;
        }

        public SignInOptions options;
        public string        sessionToken;

        public AppleGameCenter  GameCenter;
        public Oculus           OculusVR;
        public OpenID           OpenId;
    }

    /// <summary>
    /// Connect writes this field and signIn reads it, so it must be set before the base Connect
    /// reaches its sign-in stage.
    /// </summary>
    [SerializeField, ReadOnly]
    SigninServices              service;

    [SerializeField, ReadOnly]
    UnityAuthenticationOptions  loginOptions;

    /// <summary>
    /// Holds the base-class callback between logOut and the SignedOut event.
    /// </summary>
    Action logoutCallback;
    
    /// <summary>
    /// If the player is already signed in, the new provider and options are stored, but the base
    /// Connect skips sign-in. They take effect only after a logout.
    /// </summary>
    public async Task Connect(SigninServices Service , UnityAuthenticationOptions options)
    {
        service = Service;
        loginOptions = options;

        await Connect();
    }

    public async Task ConnectWithApple(string idToken, SignInOptions options)
    { await Connect(SigninServices.Apple , new UnityAuthenticationOptions() { sessionToken = idToken , options = options}); }

    /// <summary>
    /// signIn takes the signature from gameCenter.signature. The separate signature argument is
    /// only kept in sessionToken.
    /// </summary>
    public async Task ConnectWithAppleGameCenter(string signature , UnityAuthenticationOptions.AppleGameCenter gameCenter ,SignInOptions options)
    { await Connect(SigninServices.AppleGameCenter, new UnityAuthenticationOptions() { sessionToken = signature, GameCenter = gameCenter , options = options }); }

    public async Task ConnectWithFacebook(string accessToken, SignInOptions options)
    { await Connect(SigninServices.Facebook, new UnityAuthenticationOptions() { sessionToken = accessToken, options = options }); }

    public async Task ConnectWithGoogle(string idToken, SignInOptions options)
    { await Connect(SigninServices.Google, new UnityAuthenticationOptions() { sessionToken = idToken , options = options}); }

    public async Task ConnectWithGooglePlay(string authCode, SignInOptions options)
    { await Connect(SigninServices.GooglePlay, new UnityAuthenticationOptions() { sessionToken = authCode, options = options }); }

    /// <summary>
    /// Oculus sign-in uses only the nonce and user ID, so no session token is stored.
    /// </summary>
    public async Task ConnectWithOculus(UnityAuthenticationOptions.Oculus oculus, SignInOptions options)
        { await Connect(SigninServices.Oculus, new UnityAuthenticationOptions() { OculusVR = oculus, options = options }); }

    public async Task ConnectWithOpenID(string idToken , UnityAuthenticationOptions.OpenID openID, SignInOptions options)
        { await Connect(SigninServices.OpenId, new UnityAuthenticationOptions() { sessionToken = idToken , OpenId = openID, options = options }); }

    public async Task ConnectWithSteam(string sessionTicket, SignInOptions options)
        { await Connect(SigninServices.Steam, new UnityAuthenticationOptions() { sessionToken = sessionTicket , options = options}); }

    public async Task ConnectWithUnity(string token, SignInOptions options)
    { await Connect(SigninServices.Unity, new UnityAuthenticationOptions() { sessionToken = token, options = options }); }

    /// <summary>
    /// Uses the "default" profile. This runs once, guarded by the base Initialized flag.
    /// </summary>
    protected override async Task initialize()
    {
        InitializationOptions options = new InitializationOptions();

        options.SetProfile("default");

        await UnityServices.InitializeAsync(options);
    }

    protected override async Task<string> signIn()
    {
        string                  playerId = "";
        // The player ID is taken from the SignedIn event rather than a return value. This handler
        // is added on every call.
        AuthenticationService.Instance.SignedIn += () => playerId = AuthenticationService.Instance.PlayerId;

        string token = loginOptions.sessionToken;

        switch (service)
        {   
             // Anonymous ignores both sessionToken and the sign-in options.
             case SigninServices.Anonymous:
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
                break;

            case SigninServices.Apple:
                await AuthenticationService.Instance.SignInWithAppleAsync(token, loginOptions.options);
                break;

            case SigninServices.AppleGameCenter:
                string signature = loginOptions.GameCenter.signature;
                string teamPlayerID = loginOptions.GameCenter.teamPlayerID;
                string publicKeyURL = loginOptions.GameCenter.publicKeyURL;
                string salt         = loginOptions.GameCenter.salt;
                ulong timestamp     = loginOptions.GameCenter.timestamp;
                await AuthenticationService.Instance.SignInWithAppleGameCenterAsync(signature, teamPlayerID, publicKeyURL, salt , timestamp , loginOptions.options);
                break;

            case SigninServices.Facebook:
                await AuthenticationService.Instance.SignInWithFacebookAsync(token, loginOptions.options);
                break;

            case SigninServices.Google:
                await AuthenticationService.Instance.SignInWithGoogleAsync(token, loginOptions.options);
                break;
            
            case SigninServices.GooglePlay:
                await AuthenticationService.Instance.SignInWithGooglePlayGamesAsync(token, loginOptions.options);
                break;
            
            case SigninServices.Oculus:
                string nonce  = loginOptions.OculusVR.nonce;
                string userID = loginOptions.OculusVR.userID;
                await AuthenticationService.Instance.SignInWithOculusAsync(nonce, userID, loginOptions.options);
                break;

            case SigninServices.OpenId:
                string provider = loginOptions.OpenId.providerName;
                await AuthenticationService.Instance.SignInWithOpenIdConnectAsync(provider, token, loginOptions.options);
                break;
                
            case SigninServices.Steam:
                await AuthenticationService.Instance.SignInWithSteamAsync(token, loginOptions.options);
                break;
            
            case SigninServices.Unity:
                await AuthenticationService.Instance.SignInWithUnityAsync(token, loginOptions.options);
                break;
        }

        // The predicate stays true while playerId is null, empty or whitespace, so the method
        // returns only after the SignedIn handler has written an ID. A service value with no
        // matching case makes no sign-in call before this wait.
        await Timer.WaitWhile(() => ExtendedStrings.IsNullOrWhiteSpace(playerId));

        return playerId;
    }

    protected override void logOut(Action callback)
    {
        logoutCallback = callback;

        // Subscribing before SignOut puts the handler in place even if the event is raised during
        // the call. Passing false leaves stored credentials in place.
        AuthenticationService.Instance.SignedOut += m_logOut;
        AuthenticationService.Instance.SignOut(false);
    }

    /// <summary>
    /// Calls the stored callback, then unsubscribes itself, so each logOut yields one callback and
    /// handlers do not pile up across sessions.
    /// </summary>
    void m_logOut()
    {
        logoutCallback?.Invoke();
        AuthenticationService.Instance.SignedOut -= m_logOut;
    }
}

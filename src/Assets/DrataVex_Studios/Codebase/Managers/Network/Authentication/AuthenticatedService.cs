/*
 * Gives singleton services access to an Authenticator; with no authenticator they report
 * signed-out and return "N/A" for environment names.
 */
using Controllers.Utility.Events;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public abstract class AuthenticatedService<Auth> : Core.Singelton<Auth> where Auth : AuthenticatedService<Auth>
{
    protected virtual IAuthenticator authenticator
    {
        get
        {
            // When no Authenticator singleton exists, each read of this property creates one on a
            // new "@Authenticator" object.
            if (Core.Singelton<Authenticator>.Exists()) return Core.Singelton<Authenticator>.Instance();
            return CreateGameObject<Authenticator>("@Authenticator");
        }
    }
    protected bool SignedIn => authenticator != null && authenticator.SignedIn;
    protected string EnvironmentName(string key) => authenticator == null ? "N/A" : authenticator.EnvironmentName(key);
}

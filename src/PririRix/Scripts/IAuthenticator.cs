/*
 * Sign-in contract: state, player id, a sign-out event, a per-key environment name and an async
 * Connect.
 */
using System.Threading.Tasks;

public interface IAuthenticator
{
    bool SignedIn { get; }
    string PlayerID { get; }
    event Core.VoidCallback OnSignOut;
    string EnvironmentName(string key);
    Task Connect();
}

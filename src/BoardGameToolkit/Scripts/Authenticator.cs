/*
 * Concrete Unity authenticator whose environment table maps a single key to the name "production".
 */
using System.Collections.Generic;
using Unity.Services.Authentication;

public class Authenticator : UnityAuthenticator<Authenticator>
{
    protected override Dictionary<string, string> Environments => new Dictionary<string, string>()
    {
        { "00000000-0000-0000-0000-000000000000" , "production" }
    };
}

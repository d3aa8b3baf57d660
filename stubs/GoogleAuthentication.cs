// Stand-in for Google.Apis.Authentication's OAuth 2 client, which no registry here serves: only
// what src/Module1.cs calls. It builds the authorization request's address and sends nothing.
using System;
using DotNetOpenAuth.OAuth2;

namespace Google.Apis.Authentication.OAuth2
{
    public static class GoogleAuthenticationServer
    {
        public static readonly AuthorizationServerDescription Description = new AuthorizationServerDescription
        {
            AuthorizationEndpoint = new Uri("https://accounts.google.com/o/oauth2/auth"),
            TokenEndpoint = new Uri("https://accounts.google.com/o/oauth2/token"),
        };
    }
}

namespace Google.Apis.Authentication.OAuth2.DotNetOpenAuth
{
    public class NativeApplicationClient
    {
        private readonly AuthorizationServerDescription server;
        private readonly string clientIdentifier;

        /// <summary>
        /// This stub drops clientSecret, while the real client keeps it for exchanging the
        /// authorization code for a token.
        /// </summary>
        public NativeApplicationClient(AuthorizationServerDescription authorizationServer, string clientIdentifier, string clientSecret)
        {
            server = authorizationServer;
            this.clientIdentifier = clientIdentifier;
        }

        public Uri RequestUserAuthorization(IAuthorizationState authorization)
        {
            return new Uri(server.AuthorizationEndpoint.AbsoluteUri
                + "?response_type=code&client_id=" + Uri.EscapeDataString(clientIdentifier)
                + "&redirect_uri=" + Uri.EscapeDataString(authorization.Callback.AbsoluteUri)
                + "&scope=" + Uri.EscapeDataString(string.Join(" ", authorization.Scope)));
        }
    }
}

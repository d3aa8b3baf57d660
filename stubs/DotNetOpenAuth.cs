// Stand-in for DotNetOpenAuth's OAuth 2 client types, which no registry here serves: only what
// src/Module1.cs and the Google stand-in use.
using System;
using System.Collections.Generic;

namespace DotNetOpenAuth.OAuth2
{
    public class AuthorizationServerDescription
    {
        public Uri AuthorizationEndpoint { get; set; }

        public Uri TokenEndpoint { get; set; }
    }

    public interface IAuthorizationState
    {
        Uri Callback { get; set; }

        ICollection<string> Scope { get; }
    }

    public class AuthorizationState : IAuthorizationState
    {
        public AuthorizationState(IEnumerable<string> scopes)
        {
            Scope = new List<string>(scopes);
        }

        public Uri Callback { get; set; }

        public ICollection<string> Scope { get; }
    }
}

namespace Splatform
{
    public struct AuthorizationCode
    {
        public string code;
        public int issuerId;
    }

    public delegate void GetAuthorizationCodeCompletedHandler(AuthorizationCode authorizationCode);

    public struct AuthenticationToken
    {
        public string m_token;
        public string m_signature;
    }

    /// <summary>
    /// The token is nullable, so a handler must check for null before reading it.
    /// </summary>
    public delegate void GetAuthenticationTokenCompletedHandler(AuthenticationToken? authenticationToken);

    public interface IAuthenticationProvider
    {
        /// <summary>
        /// Initializes an asynchronous request to receive an authentication token, for authenticating network services.
        /// <para></para>
        /// <paramref name="url"/> is the url to the signing server.
        /// </summary>
        bool GetAuthenticationTokenAsync(string url, GetAuthenticationTokenCompletedHandler completedHandler);

        bool GetAuthorizationCodeAsync(GetAuthorizationCodeCompletedHandler completedHandler);
    }
}

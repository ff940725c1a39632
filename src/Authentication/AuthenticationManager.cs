/*
 * Wraps a CredentialStore and lazily obtains a Google OAuth2 UserCredential through
 * GoogleWebAuthorizationBroker, caching it for later calls. The store supplies the client secrets
 * and scopes and is also handed to the broker as its data store. CreateOAuth2Parameters and
 * CheckAuth both go through GetUserCredentials, which blocks on the async authorization. A failed
 * or cancelled attempt leaves the cache null, so the next call tries again.
 */
using Google.Apis.Auth.OAuth2;
using Google.GData.Client;
using GoogleConnect.Helper;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace GoogleConnect.Authentication
{
    public class AuthenticationManager
    {
        #region VARS

        /// <summary>
        /// The store may be replaced wholesale by UpdateCredentials, since ParseUpdate receives it
        /// by ref.
        /// </summary>
        private CredentialStore _credStore;
        /// <summary>
        /// Stays null until an authorization succeeds. After that it is returned as is, even when
        /// the store's credentials change.
        /// </summary>
        private UserCredential _userCredential;

        #endregion

        #region PROPS

        public string RefreshToken { get { return _credStore.RefreshToken; } }

        public string TokenInfo { get { return _credStore.TokenInfo; } }

        #endregion

        #region INIT

        public AuthenticationManager(string credentials) : this(CredentialStore.Parse(credentials)) { }

        public AuthenticationManager(CredentialStore credentials)
        {
            _credStore = credentials;
        }


        /// <summary>
        /// UPDATES CRENDETIALS
        /// DOES NOT RESET AUTH PROCESS
        /// </summary>
        public void UpdateCredentials(string credentials)
        {
            CredentialStore.ParseUpdate(credentials, ref _credStore);
        }


        #endregion

        #region FUNCTION

        /// <summary>
        /// Returns null when authorization fails. Otherwise the client id and secret come from the
        /// store and the scope and tokens come from the authorized credential's token.
        /// </summary>
        public OAuth2Parameters CreateOAuth2Parameters()
        {
            var credentials = GetUserCredentials();
            if (credentials != null)
            {
                return new OAuth2Parameters
                {
                    ClientId = _credStore.ClientSecrets.ClientId,
                    ClientSecret = _credStore.ClientSecrets.ClientSecret,
                    Scope = credentials.Token.Scope,
                    AccessToken = credentials.Token.AccessToken,
                    RefreshToken = credentials.Token.RefreshToken,
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets UserCredentials
        /// </summary>
        public UserCredential GetUserCredentials()
        {
            // Only the first successful call runs the broker.
            if (_userCredential == null)
            {
                var authTask = _GetAuth();
                // A faulted task makes Wait throw AggregateException; it is caught so that the
                // state check below reports the failure as unauthenticated.
                try
                {
                    authTask.Wait();
                }
                catch (AggregateException) { }
                // Result is read only after a successful completion, because reading it on a
                // faulted task would throw again.
                if (authTask.IsCompleted && !authTask.IsCanceled && !authTask.IsFaulted)
                {
                    _userCredential = authTask.Result;
                }
            }
            return _userCredential;
        }

        /// <summary>
        /// CHECKS AUTH
        /// </summary>
        public bool CheckAuth()
        {
            var result = GetUserCredentials();
            if (result == null)
            {
                return false;
            }else
            return true;
        }

        /// <summary>
        /// CredentialStore.USER is the user key, so tokens are stored and looked up under that one
        /// key in the store.
        /// </summary>
        private async Task<UserCredential> _GetAuth()
        {
            return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                _credStore.ClientSecrets,
                _credStore.Scopes,
                CredentialStore.USER,
                System.Threading.CancellationToken.None,
                _credStore);

        }


        #endregion
    }
}

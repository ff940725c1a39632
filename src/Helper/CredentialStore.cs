/*
 * Keeps OAuth client secrets, scopes and one user's token JSON in memory, serving the Google auth
 * library through IDataStore. A store is built by Create from separate values or by Parse from a
 * semicolon-separated settings string, and ParseUpdate later applies a newer settings string to
 * the same instance. The token is kept as a JObject under the USER key. StoreAsync and GetAsync
 * convert values to and from JSON, and RefreshToken and TokenInfo read that same entry back out
 * for the caller to persist.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GoogleConnect.Helper {
  /// <summary>
  /// This store is user centric (although the framework suggests a more general approach to stores).
  /// The supplied clientSecrets and scopes are instead *used* as per requested from the request options.
  /// User 'centric' because of the expected behaviour (which is to use the refresh token from the initial 
  /// authentication).
  /// </summary>
  public class CredentialStore : IDataStore {

    /// <summary>
    /// A single already-finished task, returned by the synchronous operations so that callers can
    /// still await them.
    /// </summary>
    private static readonly Task CompletedTask = Task.FromResult<int>(0);

    /// <summary>
    /// Maps a key to its JSON value; the token read through RefreshToken and TokenInfo sits under
    /// USER.
    /// </summary>
    private readonly IDictionary<string, JObject> _storage;

    private readonly ClientSecrets _clientsecrets;

    /// <summary>
    /// Stays null unless Create receives scopes or a parsed string has a Scopes entry.
    /// </summary>
    private String[] _scopes;

    public static readonly string USER = "user";

    public ClientSecrets ClientSecrets {
      get { return this._clientsecrets; }
    }

    public IEnumerable<string> Scopes {
      get { return _scopes; }
    }

    public string RefreshToken {
      get {
        return GetProperty<string>(USER, "refresh_token");
      }
    }

    public string TokenInfo {
      get {
        return GetAsString(USER);
      }
    }

    /// <summary>
    /// Throws CredentialsException if the id or secret is blank; a blank tokenInfo leaves USER
    /// absent, so RefreshToken and TokenInfo return null.
    /// </summary>
    public static CredentialStore Create(string clientId, string clientSecret, IEnumerable<string> scopes = null, string tokenInfo = null) {
      if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret)) {
        throw new CredentialsException();
      }
      var store = new CredentialStore(clientId, clientSecret);
      if (scopes != null) {
        store._scopes = scopes.ToArray();
      }
      if (!string.IsNullOrWhiteSpace(tokenInfo)) {
        store.SetFromString(USER, tokenInfo);
      }
      return store;
    }

    /// <summary>
    /// Reads keys such as ClientId, ClientSecret, Scopes, RefreshToken and TokenInfo, matched
    /// without regard to case; a missing ClientId or ClientSecret throws, and Scopes is split on
    /// spaces.
    /// </summary>
    public static CredentialStore Parse(string credentials) {
      var dic = StringUtil.ToDictionary(credentials, '=', ';', StringComparer.OrdinalIgnoreCase);
      CredentialStore store = null;
      if (dic.ContainsKey("ClientId") && dic.ContainsKey("ClientSecret")) {
        store = new CredentialStore(dic["ClientId"], dic["ClientSecret"]);
      }
      else {
        throw new CredentialsException();
      }
      if (store != null) {
        if (dic.ContainsKey("Scopes")) {
          var scopes = dic["Scopes"].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
          store._scopes = scopes;
        }
        // A bare refresh token is wrapped in a TokenResponse-shaped object only when no TokenInfo
        // is given, since TokenInfo fills the USER entry itself.
        if (dic.ContainsKey("RefreshToken") && !dic.ContainsKey("TokenInfo")) {
          var obj = JObject.FromObject(new TokenResponse() { RefreshToken = dic["RefreshToken"] });
          if (obj != null) {
            store._storage.Add(CredentialStore.USER, obj);
          }
        }
        if (dic.ContainsKey("TokenInfo")) {
          store.SetFromString(USER, dic["TokenInfo"]);
        }
      }
      return store;
    }

    /// <summary>
    /// Changes an existing store in place: a blank ClientId or ClientSecret keeps the current
    /// value, and a null store is left untouched.
    /// </summary>
    public static void ParseUpdate(string credentials, ref CredentialStore creds) {
      if (creds != null) {
        var dic = StringUtil.ToDictionary(credentials, '=', ';', StringComparer.OrdinalIgnoreCase);
        if (dic.ContainsKey("ClientId") && !string.IsNullOrWhiteSpace(dic["ClientId"])) {
          creds.ClientSecrets.ClientId = dic["ClientId"];
        }
        if (dic.ContainsKey("ClientSecret") && !string.IsNullOrWhiteSpace(dic["ClientSecret"])) {
          creds.ClientSecrets.ClientSecret = dic["ClientSecret"];
        }
        if (dic.ContainsKey("Scopes")) {
          var scopes = dic["Scopes"].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
          creds._scopes = scopes;
        }
        if (dic.ContainsKey("RefreshToken") && !dic.ContainsKey("TokenInfo")) {
          var obj = JObject.FromObject(new TokenResponse() { RefreshToken = dic["RefreshToken"] });
          if (obj != null) {
            // The indexer is used rather than Add because USER may already hold a token from an
            // earlier parse.
            creds._storage[CredentialStore.USER] = obj;
          }
        }
        if (dic.ContainsKey("TokenInfo")) {
          creds.SetFromString(USER, dic["TokenInfo"]);
        }
      }
    }

    public Task ClearAsync() {
      _storage.Clear();
      return CompletedTask;
    }

    public Task DeleteAsync<T>(string key) {
      _storage.Remove(key);
      return CompletedTask;
    }

    /// <summary>
    /// A missing key completes with default(T); a failed JSON conversion faults the returned task
    /// instead of throwing to the caller.
    /// </summary>
    public Task<T> GetAsync<T>(string key) {
      var tcs = new TaskCompletionSource<T>();
      JObject obj;
      if (_storage.TryGetValue(key, out obj)) {
        try {
          tcs.SetResult(obj.ToObject<T>());
        }
        catch (Exception ex) {
          tcs.SetException(ex);
        }
      }
      else {
        tcs.SetResult(default(T));
      }
      return tcs.Task;
    }

    public Task StoreAsync<T>(string key, T value) {
      // A null or empty key throws before any task is returned.
      if (string.IsNullOrEmpty(key)) {
        throw new ArgumentException("Key MUST have a value");
      }
      var obj = JObject.FromObject(value);
      if (_storage.ContainsKey(key)) {
        _storage[key] = obj;
      }
      else {
        _storage.Add(key, obj);
      }
      return CompletedTask;
    }

    private string GetAsString(string key) {
      if (_storage.ContainsKey(key)) {
        return _storage[key].ToString(Newtonsoft.Json.Formatting.None);
      }
      return null;
    }

    /// <summary>
    /// Blank JSON stores a null entry under the key instead of removing it; malformed JSON throws
    /// from JObject.Parse.
    /// </summary>
    private void SetFromString(string key, string jsonTokenInfo) {
      JObject info = null;
      if (!string.IsNullOrWhiteSpace(jsonTokenInfo)) {
        info = JObject.Parse(jsonTokenInfo);
      }

      if (_storage.ContainsKey(key)) {
        _storage[key] = info;
        return;
      }
      _storage.Add(key, info);
    }

    /// <summary>
    /// Any failure, including a missing property, returns default(T) rather than throwing.
    /// </summary>
    private T GetProperty<T>(string key, string propertyName) {
      try {
        if (_storage.ContainsKey(key)) {
          return _storage[key][propertyName].ToObject<T>();
        }
        return default(T);
      }
      catch (Exception) {
        return default(T);
      }
    }

    /// <summary>
    /// If the key is absent, the whole value becomes the entry, not a property named propertyName;
    /// errors are ignored.
    /// </summary>
    private void SetProperty<T>(string key, string propertyName, T value) {
      try {
        if (_storage.ContainsKey(key)) {
          _storage[key][propertyName] = JToken.FromObject(value);
        }
        else {
          _storage.Add(key, JObject.FromObject(value));
        }
      }
      catch (Exception) { }
    }

    private CredentialStore(string clientId, string clientSecret) {
      this._clientsecrets = new ClientSecrets() { ClientId = clientId, ClientSecret = clientSecret };
      this._storage = new Dictionary<string, JObject>();
    }


  }

  /// <summary>
  /// The parameterless form gives the message used when the client id or secret is missing.
  /// </summary>
  internal class CredentialsException : Exception {
    public CredentialsException() : base("Missing required fields.") { }
    public CredentialsException(string message) : base(message) { }
  }

}

/*
 * COM-visible entry point that routes a named call with an XML request string to the right service
 * delegator and returns a string even on error. "Authenticate" sets up or refreshes one shared
 * AuthenticationManager and, on success, initializes every registered delegator with it. Any other
 * name has the form "Prefix.Method": the prefix picks a delegator and the method is invoked on it
 * by name, with the request as its only argument. Exceptions are caught and turned into an error
 * response instead of reaching the caller.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Xml.Serialization;
using GoogleConnect.Authentication;
using GoogleConnect.Helper;
using GoogleConnect.Calendar;
using GoogleConnect.Tasks;
using GoogleConnect.Contacts;


namespace GoogleConnect
{
    [ComVisible(true)]
    public class GoogleConnector: IGoogleConnector
    {

        private AuthenticationManager _authMgr;
        /// <summary>
        /// Keyed by the prefix before the dot in call names. The default comparer makes these keys
        /// case-sensitive, although "Authenticate" itself is matched case-insensitively.
        /// </summary>
        private readonly IDictionary<string, GoogleDelegatorBase> _delegators;


        private static void RegisterDelegators(IDictionary<string, GoogleDelegatorBase> delegators)
        {
            delegators.Add("Calendar", new CalendarDelegator());
            delegators.Add("Tasks", new TasksDelegator());
            delegators.Add("Contacts", new ContactsDelegator());
        }


        public GoogleConnector()
        {
            _authMgr = null;

            _delegators = new Dictionary<string, GoogleDelegatorBase>();
            RegisterDelegators(_delegators);
        }

        public string InvokeGoogle(string name, string request)
        {
            try
            {
                if (string.Compare(name, "Authenticate", true) == 0)
                {
                    return _Authenticate(request);
                }
                else
                {
                    // Splits at the first dot only, so "Calendar.GetEvents" gives "Calendar" and
                    // "GetEvents". A name with no method part, such as "Calendar", yields one
                    // piece and is rejected below.
                    var tr = name.Split(new char[] { '.' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (tr.Length == 2)
                    {
                        string response = _InvokeMethod<string>(tr[0], tr[1], request);
                        _AppendTokenToResponse(ref response);
                        return response;
                    }
                    else
                    {
                        throw new MissingMethodException();
                    }
                }

            }
            catch (Exception ex)
            {
                // Reflection wraps the delegator's own exception in TargetInvocationException, so
                // the innermost exception is reported instead.
                if (ex is TargetInvocationException)
                {
                    return XmlUtil.ErrorResponse(name, ex.GetBaseException(), request);
                }
                else
                {
                    return XmlUtil.ErrorResponse(name, ex, request);
                }
                
            }
        }

        /// <summary>
        /// Appends "RefreshToken=...;" and "TokenInfo=...;" to the end of the response for each
        /// non-blank token, so callers receive the current tokens. Nothing is added before the
        /// first authentication or to a null response.
        /// </summary>
        private bool _AppendTokenToResponse(ref string response)
        {
            if(_authMgr != null && response != null)
            {
                string refToken = _authMgr.RefreshToken;
                if (!string.IsNullOrWhiteSpace(refToken))
                {
                    response = response + "RefreshToken=" + refToken + ";";
                }

                string accToken = _authMgr.TokenInfo;
                if (!string.IsNullOrWhiteSpace(accToken))
                {
                    response = response + "TokenInfo=" + accToken + ";";
                }

                return true;
            }
            return false;
        }
        private string _Authenticate(string credentials)
        {
            if (_authMgr == null)
            {
                _authMgr = new AuthenticationManager(credentials);
            }
            else
            {
                _authMgr.UpdateCredentials(credentials);
            }

            bool authorized = _authMgr.CheckAuth();

            // Delegators are initialized only after a successful check, so a failed login leaves
            // them with whatever service they already had.
            if (authorized)
            {
                foreach (var del in _delegators.Values)
                {
                    del.Initialize(_authMgr);
                }
            }

            if (!authorized)
            {
                return "FAIL";
            }
            return "OK";
        }

        private TResult _InvokeMethod<TResult>(string prefix, string name, params object[] parameters)
        {
            GoogleDelegatorBase del;
            if(_delegators.TryGetValue(prefix, out del))
            {
                return del.InvokeMethod<TResult>(name, BindingFlags.Instance | BindingFlags.Public, parameters);
            }
            else
            {
                throw new MissingMethodException();
            }
        }
    }
}

/*
 * Exposes Google Contacts group and contact operations as calls that take request XML and return
 * result XML. Each public method builds a fresh ContactsRequest from the OAuth2 parameters stored
 * by Init, deserializes the request into a QueryRequest, has it fill a library object or query,
 * calls the API, and serializes the mapped result through XmlUtil. Init must succeed before any
 * operation runs, because every request is built from _parameters. Update and delete first
 * retrieve the stored entry by the self URI carried in the request, then change or remove that
 * entry.
 */
using Google.Contacts;
using Google.GData.Client;
using Google.GData.Contacts;
using GoogleConnect.Authentication;
using GoogleConnect.Contacts.Data;
using GoogleConnect.Helper;
using System;


namespace GoogleConnect.Contacts
{
    public class ContactsDelegator : GoogleDelegatorBase
    {
        /// <summary>
        /// Null until Init succeeds; every ContactsRequest is created from it.
        /// </summary>
        private OAuth2Parameters _parameters;


        #region override

        /// <summary>
        /// Returns false, leaving _parameters null, when the authentication manager yields no
        /// OAuth2 parameters.
        /// </summary>
        protected override bool Init(AuthenticationManager authMgr)
        {
            _parameters = authMgr.CreateOAuth2Parameters();
            if (_parameters == null)
                return false;
            
            return true;
        }

        #endregion

        #region function

        #region group

        public string CreateGroup(string request)
        {
            ContactsRequest rqst = _createRequest();

            var group = new Group();
            var param = XmlUtil.XmlDeserialize<QueryRequest>(request);
            param.Fill(ref group);

            // Inserts into the groups feed of the authenticated user ("default") and maps the
            // entry the server returns, so the result carries values the server assigned, such as
            // the group Id.
            var uri = new Uri(GroupsQuery.CreateGroupsUri("default"));
            var newGroup = rqst.Insert(uri, group);
            var groupMapping = GroupMapping.Map(newGroup);

            return XmlUtil.XmlSerialize(groupMapping);
        }

        public string GetGroups(string request)
        {
            ContactsRequest rqst = _createRequest();

            Feed<Group> groups;

            // A null, empty or whitespace request fetches the unfiltered group feed; otherwise the
            // request's values narrow a query on the default user's groups URI.
            if (!String.IsNullOrWhiteSpace(request))
            {
                var query = new GroupsQuery(GroupsQuery.CreateGroupsUri("default"));
                var param = XmlUtil.XmlDeserialize<QueryRequest>(request);

                param.Fill(ref query);

                groups = rqst.Get<Group>(query);
            }
            else
            {
                groups = rqst.GetGroups();
            }
            var groupsMapping = GroupsMapping.Map(groups);

            return XmlUtil.XmlSerialize(groupsMapping);
        }

        #endregion

        #region contact

        public string GetContacts(string request)
        {
            ContactsRequest cr = _createRequest();

            Feed<Google.Contacts.Contact> contacts;

            // Same split as GetGroups: a blank request means the unfiltered contact feed, anything
            // else a query built from the request.
            if (!String.IsNullOrWhiteSpace(request))
            {
                var query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
                var param = XmlUtil.XmlDeserialize<QueryRequest>(request);

                param.Fill(ref query);

                contacts = cr.Get<Google.Contacts.Contact>(query);
            }
            else
            {
                contacts = cr.GetContacts();
            }
            var contactsMapping = ContactsMapping.Map(contacts);

            return XmlUtil.XmlSerialize(contactsMapping);
        }

        public string CreateContact(string request)
        {
            ContactsRequest cr = _createRequest();
            var contact = new Google.Contacts.Contact();
            var param = XmlUtil.XmlDeserialize<QueryRequest>(request);
            param.FillNew(ref contact);

            var uri = new Uri(ContactsQuery.CreateContactsUri("default"));
            var newContact = cr.Insert(uri, contact);
            var contactMapping = ContactMapping.Map(newContact);

            return XmlUtil.XmlSerialize(contactMapping);
        }

        public string UpdateContact(string request)
        {
            ContactsRequest cr = _createRequest();
            var param = XmlUtil.XmlDeserialize<QueryRequest>(request);
            var uri = new Uri(param.Contact.Self);
            // The stored entry is fetched first so that FillUpdate edits the full server copy;
            // fields the request does not set go back to the server unchanged through Update.
            var entry = cr.Retrieve<Google.Contacts.Contact>(uri);

            param.FillUpdate(ref entry);
            var contact = cr.Update(entry);
            var contactMapping = ContactMapping.Map(contact);

            return XmlUtil.XmlSerialize(contactMapping);
        }

        public string DeleteContact(string request)
        {
            ContactsRequest cr = _createRequest();
            var param = XmlUtil.XmlDeserialize<QueryRequest>(request);
            var uri = new Uri(param.Contact.Self);
            // Delete takes the retrieved entry rather than the URI; on success an empty string is
            // returned instead of XML.
            var entry = cr.Retrieve<Google.Contacts.Contact>(uri);

            cr.Delete(entry);

            return "";
        }


        #endregion
        #region private

        private ContactsRequest _createRequest()
        {
            // A new ContactsRequest is built on every call, with "GoogleConnect" as the
            // application name passed to RequestSettings.
            var settings = new RequestSettings("GoogleConnect", _parameters);

            return new ContactsRequest(settings);
        }

        #endregion

        #endregion
    }
}

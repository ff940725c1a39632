// Stand-in for the GData contacts libraries (Google.GData.Client, Google.GData.Contacts,
// Google.GData.Extensions, Google.Contacts) together with Google's contacts service (see
// README.md): no registry serves them and the service can't be reached here. Only what src/ calls;
// the requests work on one account held in memory for the process, a list of entries per feed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using GoogleStubs;
using Newtonsoft.Json;

namespace Google.GData.Client
{
    public class OAuth2Parameters
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Scope { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class RequestSettings
    {
        /// <summary>
        /// Both arguments are dropped in this stub, so no credentials are sent. The library uses
        /// them to authorize each request to the service.
        /// </summary>
        public RequestSettings(string applicationName, OAuth2Parameters parameters)
        {
        }
    }

    public class Feed<T>
    {
        public int TotalResults { get; set; }
        public int StartIndex { get; set; }
        public int PageSize { get; set; }
        public int Maximum { get; set; }
        public IEnumerable<T> Entries { get; set; }
    }

    public abstract class Entry
    {
        public string Id { get; set; }
        public string Self { get; set; }
        public DateTime Updated { get; set; }
        public bool Deleted { get; set; }
    }
}

namespace Google.GData.Extensions
{
    public class ExtensionCollection<T> : List<T>
    {
    }

    public class Name
    {
        public string FullName { get; set; }
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
        public string AdditionalName { get; set; }
    }

    public class EMail
    {
        public string Address { get; set; }
        public bool Primary { get; set; }
        public string Rel { get; set; }
        public string Label { get; set; }
    }

    public class PhoneNumber
    {
        public string Value { get; set; }
        public bool Primary { get; set; }
        public string Rel { get; set; }
        public string Label { get; set; }
    }

    public class StructuredPostalAddress
    {
        public string Street { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public bool Primary { get; set; }
        public string Rel { get; set; }
        public string Label { get; set; }
    }

    public class ExtendedProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace Google.GData.Contacts
{
    public class ContactsQuery
    {
        public ContactsQuery(string uri)
        {
            Uri = uri;
            NumberToRetrieve = -1;
            StartIndex = 1;
        }

        internal string Uri { get; private set; }

        public int NumberToRetrieve { get; set; }
        public int StartIndex { get; set; }
        public DateTime StartDate { get; set; }
        public bool ShowDeleted { get; set; }
        public string OrderBy { get; set; }
        public string SortOrder { get; set; }
        public string Group { get; set; }

        public static string CreateContactsUri(string user)
        {
            return "https://www.google.com/m8/feeds/contacts/" + (user ?? "default") + "/full";
        }
    }

    public class GroupsQuery : ContactsQuery
    {
        public GroupsQuery(string uri) : base(uri)
        {
        }

        public static string CreateGroupsUri(string user)
        {
            return "https://www.google.com/m8/feeds/groups/" + (user ?? "default") + "/full";
        }
    }

    public class GroupMembership
    {
        public string HRef { get; set; }
    }

    public class ContactEntry
    {
        public string Birthday { get; set; }
    }
}

namespace Google.Contacts
{
    public class Contact : Entry
    {
        public Contact()
        {
            Name = new Name();
            Emails = new ExtensionCollection<EMail>();
            Phonenumbers = new ExtensionCollection<PhoneNumber>();
            PostalAddresses = new ExtensionCollection<StructuredPostalAddress>();
            ExtendedProperties = new ExtensionCollection<ExtendedProperty>();
            GroupMembership = new ExtensionCollection<GroupMembership>();
            ContactEntry = new ContactEntry();
        }

        public Name Name { get; set; }
        public ExtensionCollection<EMail> Emails { get; set; }
        public ExtensionCollection<PhoneNumber> Phonenumbers { get; set; }
        public ExtensionCollection<StructuredPostalAddress> PostalAddresses { get; set; }
        public ExtensionCollection<ExtendedProperty> ExtendedProperties { get; set; }
        public ExtensionCollection<GroupMembership> GroupMembership { get; set; }
        public ContactEntry ContactEntry { get; set; }

        [JsonIgnore]
        public EMail PrimaryEmail { get { return Emails.FirstOrDefault(e => e.Primary); } }

        [JsonIgnore]
        public PhoneNumber PrimaryPhonenumber { get { return Phonenumbers.FirstOrDefault(p => p.Primary); } }

        [JsonIgnore]
        public StructuredPostalAddress PrimaryPostalAddress { get { return PostalAddresses.FirstOrDefault(a => a.Primary); } }
    }

    public class Group : Entry
    {
        public string Title { get; set; }
        public string SystemGroup { get; set; }
    }

    /// <summary>
    /// The account: the entries of each feed, keyed by the feed's URI.
    /// </summary>
    internal static class ContactsAccount
    {
        internal static readonly Dictionary<string, List<Entry>> Feeds = new Dictionary<string, List<Entry>>();

        private static int _lastId;

        static ContactsAccount()
        {
            // Only the My Contacts system group exists here. The service also gives each account
            // other system groups, such as Friends, Family and Coworkers.
            Add(new Uri(GroupsQuery.CreateGroupsUri(null)), new Group { Title = "System Group: My Contacts", SystemGroup = "Contacts" });
        }

        internal static Exception Fail(HttpStatusCode status, string message)
        {
            return Stub.Fail("contacts", status, message);
        }

        internal static List<Entry> Feed(string uri)
        {
            List<Entry> feed;
            string key = new Uri(uri).AbsoluteUri;
            if (!Feeds.TryGetValue(key, out feed))
            {
                Feeds[key] = feed = new List<Entry>();
            }
            return feed;
        }

        /// <summary>
        /// A new id under the feed's base projection, and the entry's own URI under the feed.
        /// </summary>
        internal static Entry Add(Uri feedUri, Entry entry)
        {
            string n = (++_lastId).ToString();
            // The id keeps "default" in its path and ends in a decimal counter shared by all
            // feeds. The service puts the account's email address there and its own identifier at
            // the end.
            entry.Id = Regex.Replace(feedUri.AbsoluteUri, "^https:(.*)/full$", "http:$1/base") + "/" + n;
            entry.Self = feedUri.AbsoluteUri + "/" + n;
            entry.Updated = DateTime.UtcNow;
            Feed(feedUri.AbsoluteUri).Add(entry);
            return entry;
        }

        /// <summary>
        /// The feed that holds the entry with this URI, and the entry's place in it.
        /// </summary>
        internal static List<Entry> FeedOf(string self, out int index)
        {
            foreach (var feed in Feeds.Values)
            {
                index = feed.FindIndex(e => e.Self == self);
                if (index >= 0)
                {
                    return feed;
                }
            }
            throw Fail(HttpStatusCode.NotFound, "Entry not found: " + self);
        }
    }

    public class ContactsRequest
    {
        public ContactsRequest(RequestSettings settings)
        {
        }

        public Feed<Contact> GetContacts()
        {
            return Get<Contact>(new ContactsQuery(ContactsQuery.CreateContactsUri(null)));
        }

        public Feed<Group> GetGroups()
        {
            return Get<Group>(new GroupsQuery(GroupsQuery.CreateGroupsUri(null)));
        }

        public Feed<T> Get<T>(ContactsQuery query) where T : Entry
        {
            var matched = ContactsAccount.Feed(query.Uri).OfType<T>()
                .Where(e => query.ShowDeleted || !e.Deleted)
                .Where(e => e.Updated.ToUniversalTime() >= query.StartDate.ToUniversalTime())
                .Where(e => query.Group == null || (e as Contact)?.GroupMembership.Any(m => m.HRef == query.Group) == true)
                .ToList();
            if (string.Equals(query.OrderBy, "lastmodified", StringComparison.OrdinalIgnoreCase))
            {
                matched = matched.OrderBy(e => e.Updated).ToList();
            }
            if (string.Equals(query.SortOrder, "descending", StringComparison.OrdinalIgnoreCase))
            {
                matched.Reverse();
            }
            int start = Math.Max(query.StartIndex, 1);
            int size = query.NumberToRetrieve > 0 ? query.NumberToRetrieve : 25;
            return new Feed<T>
            {
                TotalResults = matched.Count,
                StartIndex = start,
                PageSize = size,
                Maximum = query.NumberToRetrieve,
                Entries = Stub.Copy(matched.Skip(start - 1).Take(size).ToList())
            };
        }

        /// <summary>
        /// An id sent in is replaced, as the service does.
        /// </summary>
        public T Insert<T>(Uri feedUri, T entry) where T : Entry
        {
            return Stub.Copy((T)ContactsAccount.Add(feedUri, Stub.Copy(entry)));
        }

        public T Retrieve<T>(Uri entryUri) where T : Entry
        {
            int index;
            var entry = ContactsAccount.FeedOf(entryUri.AbsoluteUri, out index)[index] as T;
            return Stub.Copy(entry ?? throw ContactsAccount.Fail(HttpStatusCode.NotFound, "Entry not found: " + entryUri));
        }

        /// <summary>
        /// No version check is made, so a stale copy simply overwrites the stored entry. The
        /// service compares the entry's ETag and refuses a stale update.
        /// </summary>
        public T Update<T>(T entry) where T : Entry
        {
            int index;
            var feed = ContactsAccount.FeedOf(entry.Self, out index);
            var stored = Stub.Copy(entry);
            stored.Id = feed[index].Id;
            stored.Updated = DateTime.UtcNow;
            feed[index] = stored;
            return Stub.Copy(stored);
        }

        /// <summary>
        /// The stored entry becomes a deleted one: its data is dropped.
        /// </summary>
        public void Delete<T>(T entry) where T : Entry
        {
            int index;
            var feed = ContactsAccount.FeedOf(entry.Self, out index);
            var deleted = (Entry)Activator.CreateInstance(feed[index].GetType());
            deleted.Id = feed[index].Id;
            deleted.Self = entry.Self;
            deleted.Updated = DateTime.UtcNow;
            deleted.Deleted = true;
            feed[index] = deleted;
        }
    }
}

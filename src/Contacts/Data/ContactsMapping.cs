/*
 * Turns Google Contacts library objects into XML-serializable classes and writes mapping values
 * back onto library objects. The static Map methods copy library data into the mapping types that
 * XmlUtil serializes; for a contact only one email, phone and postal address is kept, chosen as
 * the primary entry, else the first with the work rel value, else the first entry. FillNew and
 * FillUpdate go the other way: a ContactMapping's fields are written onto a new contact or onto
 * one already retrieved from the server, and FillUpdate can also move the primary flag between
 * entries. The collection classes wrap every entry of a library list in input order.
 */
using Google.GData.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace GoogleConnect.Contacts.Data
{
    #region Contacts

    /// <summary>
    /// Carries the feed's paging numbers alongside the contacts, so the XML reports where this page
    /// starts, the page size and how many results exist in total.
    /// </summary>
    [XmlRoot("contacts")]
    public class ContactsMapping
    {
        [XmlElement("startindex")]
        public int StartIndex        { get; set; }

        [XmlElement("maximum")]
        public int Maximum        { get; set; }

        [XmlElement("pagesize")]
        public int PageSize        { get; set; }

        [XmlElement("totalresults")]
        public int TotalResults        { get; set; }

        [XmlElement("contact")]
        public List<ContactMapping> Ctcs        { get; set; }

        /// <summary>
        /// Copies the four paging values as the feed reports them and maps each entry in feed
        /// order. When Entries is null, Ctcs stays null rather than becoming an empty list.
        /// </summary>
        public static ContactsMapping Map(Feed<Google.Contacts.Contact> contacts)
        {
            var rtns = new ContactsMapping();
            
            rtns.StartIndex     = contacts.StartIndex;
            rtns.Maximum        = contacts.Maximum;
            rtns.PageSize       = contacts.PageSize;
            rtns.TotalResults   = contacts.TotalResults;

            if (contacts.Entries != null)
            {
                rtns.Ctcs = new List<ContactMapping>();
                foreach (var contact in contacts.Entries)
                {
                    rtns.Ctcs.Add(ContactMapping.Map(contact));
                }
            }

            return rtns;
        }
    }

    /// <summary>
    /// Holds one value per kind, a single name, email, phone and address, while a Google contact
    /// can have several of each; Map decides which stored entry is shown, and FillUpdate decides
    /// which stored entry a value lands in.
    /// </summary>
    [XmlRoot("contact")]
    public class ContactMapping
    {
        #region property

        [XmlElement("id")]
        public string Id { get; set; }

        /// <summary>
        /// The entry's self URI as the library reports it; the delegator's update and delete build
        /// a Uri from a Self value to retrieve the stored entry.
        /// </summary>
        [XmlElement("self")]
        public string Self { get; set; }

        [XmlElement("name")]
        public NameMapping Name { get; set; }

        [XmlElement("email")]
        public EmailAddressMapping Email { get; set; }

        [XmlElement("phone")]
        public PhoneMapping Phone { get; set; }

        [XmlElement("address")]
        public AddressMapping Address { get; set; }

        [XmlElement("birthday")]
        public String BirthDay { get; set; }

        /// <summary>
        /// Kept on the Google side as an extended property named FutureId; Map reads it back by
        /// that name, ignoring case.
        /// </summary>
        [XmlElement("futureid")]
        public String FutureId { get; set; }

        #region completed

        [XmlElement("updated")]
        public DateTime Updated { get; set; }

        [XmlElement("deleted")]
        public Boolean Deleted { get; set; }

        #endregion

        #endregion

        #region function

        /// <summary>
        /// Name is mapped only when present; birthday, update time and deleted flag are copied
        /// directly. Email, phone and address each use the same three-step choice of a single
        /// entry.
        /// </summary>
        public static ContactMapping Map(Google.Contacts.Contact contact)
        {
            var rtns = new ContactMapping();

            rtns.Id = contact.Id;

            rtns.Self = contact.Self;

            if (contact.Name != null)
            {
                rtns.Name = NameMapping.Map(contact.Name);
            }

            // Example: no primary email and Emails = [home h@x, work w@x, work v@x]: email starts
            // as h@x, the loop stops at w@x, so w@x is mapped. With no work entry the first, h@x,
            // stays.
            if (contact.PrimaryEmail != null)
            {
                rtns.Email = EmailAddressMapping.Map(contact.PrimaryEmail);
            }
            else if (contact.Emails != null && contact.Emails.Count > 0)
            {
                var email = contact.Emails[0];

                foreach (var adr in contact.Emails)
                {
                    // The rel must match exactly and case-sensitively; a null Rel never matches,
                    // and the break keeps the first work entry.
                    if (String.Compare(adr.Rel, "http://schemas.google.com/g/2005#work") == 0)
                    {
                        email = adr;
                        break;
                    }
                }

                rtns.Email = EmailAddressMapping.Map(email);
            }

            if (contact.PrimaryPhonenumber != null)
            {
                rtns.Phone = PhoneMapping.Map(contact.PrimaryPhonenumber);
            }
            else if (contact.Phonenumbers != null && contact.Phonenumbers.Count > 0)
            {
                var tel = contact.Phonenumbers[0];

                foreach (var num in contact.Phonenumbers)
                {
                    if (String.Compare(num.Rel, "http://schemas.google.com/g/2005#work") == 0)
                    {
                        tel = num;
                        break;
                    }
                }

                rtns.Phone = PhoneMapping.Map(tel);
            }

            // Same choice for postal addresses; only the chosen entry is mapped, so any other
            // addresses are left out of the XML.
            if (contact.PrimaryPostalAddress != null)
            {
                rtns.Address = AddressMapping.Map(contact.PrimaryPostalAddress);
            }
            else if (contact.PostalAddresses != null && contact.PostalAddresses.Count > 0)
            {
                var adr = contact.PostalAddresses[0];

                foreach (var a in contact.PostalAddresses)
                {
                    if (String.Compare(a.Rel, "http://schemas.google.com/g/2005#work") == 0)
                    {
                        adr = a;
                        break;
                    }
                }

                rtns.Address = AddressMapping.Map(adr);
            }

            rtns.BirthDay = contact.ContactEntry.Birthday;

            // Only the first property whose name equals FutureId, ignoring case, is used; without
            // one FutureId stays null.
            if (contact.ExtendedProperties != null)
            {
                foreach (var prop in contact.ExtendedProperties)
                {
                    if (String.Compare(prop.Name, "FutureId", true) == 0)
                    {
                        rtns.FutureId = prop.Value;
                        break;
                    }
                }
            }

            rtns.Updated = contact.Updated;
            rtns.Deleted = contact.Deleted;

            return rtns;
        }

        /// <summary>
        /// Appends one entry per kind that is set, each marked primary with the work rel value,
        /// whatever Primary, Rel or Label the mapping holds; kinds left null add nothing. Nothing
        /// is matched or replaced, so a contact that already has entries would gain a second
        /// primary one.
        /// </summary>
        public void FillNew(ref Google.Contacts.Contact contact)
        {
            if (Name != null)
            {
                // Name fields are written onto the contact's existing Name object, and each is set
                // even when the mapping's value is null.
                var n = contact.Name;

                n.FullName = Name.FullName;
                n.FamilyName = Name.FamilyName;
                n.GivenName = Name.GivenName;
                n.NameSuffix = Name.NameSuffix;
                n.NamePrefix = Name.NamePrefix;
                n.AdditionalName = Name.AdditionalName;
            }

            if (Email != null)
            {
                var e = new Google.GData.Extensions.EMail();

                e.Address = Email.Address;

                e.Primary = true;
                e.Rel = "http://schemas.google.com/g/2005#work";

                contact.Emails.Add(e);
            }

            if (Phone != null)
            {
                var p = new Google.GData.Extensions.PhoneNumber();

                p.Value = Phone.Number;

                p.Primary = true;
                p.Rel = "http://schemas.google.com/g/2005#work";

                contact.Phonenumbers.Add(p);
            }

            if (Address != null)
            {
                var a = new Google.GData.Extensions.StructuredPostalAddress();

                // Only street, postcode, city and country are carried over; Region and Label from
                // the mapping are not set.
                a.Street = Address.Street;
                a.Postcode = Address.Postcode;
                a.City = Address.City;
                a.Country = Address.Country;

                a.Primary = true;
                a.Rel = "http://schemas.google.com/g/2005#work";

                contact.PostalAddresses.Add(a);
            }

            // Set even when BirthDay is null, unlike FillUpdate, which keeps the stored birthday
            // in that case.
            contact.ContactEntry.Birthday = BirthDay;

            // A blank or whitespace FutureId adds no property; the fixed name FutureId is what Map
            // later looks for.
            if (!String.IsNullOrWhiteSpace(FutureId))
            {
                var exts = contact.ExtendedProperties;
                var ext = new Google.GData.Extensions.ExtendedProperty();

                ext.Name = "FutureId";
                ext.Value = FutureId;

                exts.Add(ext);
            }
        }

        /// <summary>
        /// Edits a contact already retrieved from the server in place, so entries this method does
        /// not touch survive when the entry is sent back. A null Name, Email, Phone or Address
        /// leaves that part unchanged; otherwise each value either makes a matching entry the only
        /// primary one, overwrites the current primary entry, or is appended as a new primary
        /// entry.
        /// </summary>
        public void FillUpdate(ref Google.Contacts.Contact contact)
        {
            if (Name != null)
            {
                var n = contact.Name;

                n.FullName = Name.FullName;
                n.FamilyName = Name.FamilyName;
                n.GivenName = Name.GivenName;
                n.NameSuffix = Name.NameSuffix;
                n.NamePrefix = Name.NamePrefix;
                n.AdditionalName = Name.AdditionalName;
            }

            if (Email != null)
            {
                bool isFind = false;

                // A request marked primary first looks for its address among all entries; that
                // entry becomes the only primary one. Without such a match the primary entry's
                // address is overwritten. For example, with [primary a@x, b@x] and a request for
                // primary b@x, b@x becomes primary and a@x stays as a non-primary entry.
                var match = Email.Primary ? contact.Emails.FirstOrDefault(e => String.Compare(Email.Address, e.Address) == 0) : null;
                foreach (var e in contact.Emails)
                {
                    // The matched entry keeps its own rel and label; only the primary flags of the
                    // list change.
                    if (e == match)
                    {
                        foreach (var other in contact.Emails) other.Primary = false;
                        e.Primary = true;
                        isFind = true;
                        break;
                    }
                    else if(e.Primary && match == null)
                    {
                        // Overwriting keeps the entry's label and forces the work rel value,
                        // whatever rel it had before.
                        e.Address = Email.Address;
                        e.Rel = "http://schemas.google.com/g/2005#work";
                        isFind = true;
                        break;
                    }
                }
                // Reached when no entry matched and none was primary, including an empty list; the
                // new entry is primary even when the mapping's Primary was false. Example: Emails
                // = [h@x, not primary] and a request for c@x append c@x as a second, primary
                // entry.
                if (!isFind)
                {
                    contact.Emails.Add(new Google.GData.Extensions.EMail { Address = Email.Address, Primary = true, Rel = "http://schemas.google.com/g/2005#work" });
                }
            }

            if (Phone != null)
            {
                bool isFind = false;

                // Same rule as for email: a matching number (when the request marks it primary)
                // becomes the only primary one; otherwise the primary number is overwritten in
                // place.
                var match = Phone.Primary ? contact.Phonenumbers.FirstOrDefault(p => String.Compare(Phone.Number, p.Value) == 0) : null;
                foreach (var p in contact.Phonenumbers)
                {
                    // A number matches only on exactly equal text, so "555-0100" and "5550100"
                    // count as different numbers and no match is found.
                    if (p == match)
                    {
                        foreach (var other in contact.Phonenumbers) other.Primary = false;
                        p.Primary = true;
                        isFind = true;
                        break;
                    }
                    else if (p.Primary && match == null)
                    {
                        // As with email, the overwritten number keeps its label and takes the work
                        // rel value.
                        p.Value = Phone.Number;
                        p.Rel = "http://schemas.google.com/g/2005#work";
                        isFind = true;
                        break;
                    }
                }
                // Same fallback as for email: with no primary entry and no match, a primary work
                // number is appended.
                if (!isFind)
                {
                    var p = new Google.GData.Extensions.PhoneNumber();

                    p.Value = Phone.Number;
                    p.Primary = true;
                    p.Rel = "http://schemas.google.com/g/2005#work";

                    contact.Phonenumbers.Add(p);
                }
            }

            if (Address != null)
            {
                bool isFind = false;

                // A match needs all four fields to be equal. String.Compare here is
                // case-sensitive, so "Main St" and "main st" count as different, and the primary
                // entry is overwritten instead.
                var match = Address.Primary ? contact.PostalAddresses.FirstOrDefault(a =>
                        String.Compare(Address.Street, a.Street) == 0 &&
                        String.Compare(Address.Postcode, a.Postcode) == 0 &&
                        String.Compare(Address.City, a.City) == 0 &&
                        String.Compare(Address.Country, a.Country) == 0) : null;
                foreach (var a in contact.PostalAddresses)
                {
                    if (a == match)
                    {
                        foreach (var other in contact.PostalAddresses) other.Primary = false;
                        a.Primary = true;
                        isFind = true;
                        break;
                    }
                    else if (a.Primary && match == null)
                    {
                        // Region and Label are not overwritten, so they keep the stored entry's
                        // values while the four compared fields change.
                        a.Street = Address.Street;
                        a.Postcode = Address.Postcode;
                        a.City = Address.City;
                        a.Country = Address.Country;
                        a.Primary = true;
                        a.Rel = "http://schemas.google.com/g/2005#work";
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    contact.PostalAddresses.Add(
                        new Google.GData.Extensions.StructuredPostalAddress
                        {
                            Street = Address.Street,
                            Postcode = Address.Postcode,
                            City = Address.City,
                            Country = Address.Country,
                            Primary = true,
                            Rel = "http://schemas.google.com/g/2005#work"
                        }
                    );
                }
            }

            // A request without a birthday keeps the stored one.
            if (BirthDay != null)
            {
                contact.ContactEntry.Birthday = BirthDay;
            }

            // A blank FutureId leaves extended properties untouched, so an update cannot clear a
            // stored FutureId. The name match ignores case, so a stored "futureid" is updated in
            // place rather than duplicated.
            if (!String.IsNullOrWhiteSpace(FutureId))
            {
                bool isFind = false;

                foreach (var prop in contact.ExtendedProperties)
                {
                    if (String.Compare(prop.Name, "FutureId", true) == 0)
                    {
                        prop.Value = FutureId;
                        isFind= true;
                        break;
                    }
                }
                if (!isFind)
                {
                    var exts = contact.ExtendedProperties;
                    var ext = new Google.GData.Extensions.ExtendedProperty();

                    ext.Name = "FutureId";
                    ext.Value = FutureId;

                    exts.Add(ext);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Map copies all six name parts unchanged, nulls included.
    /// </summary>
    [XmlRoot("name")]
    public class NameMapping
    {
        [XmlElement("fullname")]
        public string FullName        { get; set; }

        [XmlElement("familyname")]
        public string FamilyName        { get; set; }

        [XmlElement("givenname")]
        public string GivenName        { get; set; }

        [XmlElement("nameprefix")]
        public string NamePrefix        { get; set; }

        [XmlElement("namesuffix")]
        public string NameSuffix        { get; set; }

        [XmlElement("additionalname")]
        public string AdditionalName        { get; set; }

        public static NameMapping Map(Google.GData.Extensions.Name name)
        {
            return new NameMapping
            {
                FullName        = name.FullName,
                FamilyName      = name.FamilyName,
                GivenName       = name.GivenName,
                NamePrefix      = name.NamePrefix,
                NameSuffix      = name.NameSuffix,
                AdditionalName  = name.AdditionalName
            };
        }
    }

    /// <summary>
    /// Unlike ContactMapping, keeps every address in list order; Map always sets Adrs to a list,
    /// empty for an empty collection. Adrs is a public field, which XmlSerializer writes the same
    /// way as a property.
    /// </summary>
    [XmlRoot("addresses")]
    public class AddressesMapping
    {
        [XmlElement("address")]
        public List<AddressMapping> Adrs;

        public static AddressesMapping Map(Google.GData.Extensions.ExtensionCollection<Google.GData.Extensions.StructuredPostalAddress> addresses)
        {
            var mapping = new AddressesMapping();

            mapping.Adrs = new List<AddressMapping>();
            foreach (var adr in addresses)
            {
                mapping.Adrs.Add(AddressMapping.Map(adr));
            }

            return mapping;
        }
    }

    /// <summary>
    /// Map copies every field, including Region, Label and Rel, while FillNew and FillUpdate write
    /// back only street, postcode, city and country.
    /// </summary>
    [XmlRoot("address")]
    public class AddressMapping
    {
        #region property

        [XmlElement("primary")]
        public bool Primary { get; set; }

        [XmlElement("label")]
        public string Label        { get; set; }

        [XmlElement("street")]
        public string Street        { get; set; }

        [XmlElement("postcode")]
        public string Postcode        { get; set; }

        [XmlElement("city")]
        public string City        { get; set; }

        [XmlElement("country")]
        public string Country        { get; set; }

        [XmlElement("region")]
        public string Region        { get; set; }

        [XmlElement("rel")]
        public string Rel        { get; set; }

        #endregion

        #region function

        public static AddressMapping Map(Google.GData.Extensions.StructuredPostalAddress address)
        {
            return new AddressMapping
            {
                Primary         = address.Primary,
                Label           = address.Label,
                Street          = address.Street,
                Postcode        = address.Postcode,
                City            = address.City,
                Region          = address.Region,
                Country         = address.Country,
                Rel             = address.Rel
            };
        }

        #endregion
    }

    /// <summary>
    /// Keeps every email of the collection in order; Adresses is always a list after Map.
    /// </summary>
    [XmlRoot("emails")]
    public class EmailAddressesMapping
    {
        [XmlElement("email")]
        public List<EmailAddressMapping> Adresses;

        public static EmailAddressesMapping Map(Google.GData.Extensions.ExtensionCollection<Google.GData.Extensions.EMail> emails)
        {
            var mapping = new EmailAddressesMapping();
            
            mapping.Adresses = new List<EmailAddressMapping>();
            foreach (var email in emails)
            {
                mapping.Adresses.Add(EmailAddressMapping.Map(email));
            }

            return mapping;
        }
    }

    /// <summary>
    /// Map copies the four fields as the library holds them.
    /// </summary>
    [XmlRoot("email")]
    public class EmailAddressMapping
    {
        #region property

        [XmlElement("primary")]
        public bool Primary { get; set; }

        [XmlElement("label")]
        public string Label        { get; set; }

        [XmlElement("address")]
        public string Address        { get; set; }

        [XmlElement("rel")]
        public string Rel        { get; set; }

        #endregion

        #region function

        public static EmailAddressMapping Map(Google.GData.Extensions.EMail email)
        {
            return new EmailAddressMapping
            {
                Primary         = email.Primary,
                Label           = email.Label,
                Address         = email.Address,
                Rel             = email.Rel
            };
        }

        #endregion
    }

    /// <summary>
    /// Keeps every phone number in order; Tels is always a list after Map.
    /// </summary>
    [XmlRoot("phones")]
    public class PhonesMapping
    {
        [XmlElement("phone")]
        public List<PhoneMapping> Tels;

        public static PhonesMapping Map(Google.GData.Extensions.ExtensionCollection<Google.GData.Extensions.PhoneNumber> phones)
        {
            var mapping = new PhonesMapping();

            mapping.Tels = new List<PhoneMapping>();
            foreach (var tel in phones)
            {
                mapping.Tels.Add(PhoneMapping.Map(tel));
            }

            return mapping;
        }
    }

    /// <summary>
    /// Number is filled from the library's Value field and written as the number element.
    /// </summary>
    [XmlRoot("phone")]
    public class PhoneMapping
    {
        #region property

        [XmlElement("primary")]
        public bool Primary { get; set; }

        [XmlElement("label")]
        public string Label        { get; set; }

        [XmlElement("number")]
        public string Number        { get; set; }

        [XmlElement("rel")]
        public string Rel        { get; set; }

        #endregion

        #region function

        public static PhoneMapping Map(Google.GData.Extensions.PhoneNumber phone)
        {
            return new PhoneMapping
            {
                Primary         = phone.Primary,
                Label           = phone.Label,
                Number          = phone.Value,
                Rel             = phone.Rel
            };
        }

        #endregion
    }

    /// <summary>
    /// Maps every entry of the group feed in order; Grps is a list even when the feed holds no
    /// entries.
    /// </summary>
    [XmlRoot("groups")]
    public class GroupsMapping
    {
        [XmlElement("group")]
        public List<GroupMapping> Grps        { get; set; }


        public static GroupsMapping Map(Feed<Google.Contacts.Group> groups)
        {
            var rtns = new GroupsMapping();

            rtns.Grps = new List<GroupMapping>();
            foreach (Google.Contacts.Group group in groups.Entries)
            {
                rtns.Grps.Add(GroupMapping.Map(group));
            }

            return rtns;
        }
    }

    [XmlRoot("group")]
    public class GroupMapping
    {
        #region property

        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("systemgroup")]
        public string SystemGroup { get; set; }

        #endregion

        #region function

        /// <summary>
        /// SystemGroup stays null when the library value is null, empty or whitespace;
        /// XmlSerializer writes no element for a null string, so systemgroup appears only when the
        /// value is non-blank.
        /// </summary>
        public static GroupMapping Map(Google.Contacts.Group group)
        {
            var rtns = new GroupMapping();

            rtns.Id = group.Id;
            rtns.Title = group.Title;

            if (!String.IsNullOrWhiteSpace(group.SystemGroup))
                rtns.SystemGroup = group.SystemGroup;

            return rtns;
        }

        /// <summary>
        /// Copies Id and Title onto the given group, overwriting both even when they are null.
        /// </summary>
        public void Fill(ref Google.Contacts.Group group)
        {
            group.Id = Id;
            group.Title = Title;
        }
        #endregion
    }

    #endregion
}

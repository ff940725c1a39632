/*
 * Drives the contacts calls of a signed-in GoogleConnector with XML requests and checks the XML
 * replies, covering groups, contacts created in a group, updates and deletes. The account is one
 * per process and keeps what earlier tests created, so each test makes a group of its own and
 * lists only that group's members. The last two tests run ContactMapping's Map and FillUpdate
 * directly on library Contact objects, pinning down how primary entries are chosen and merged.
 */
using System.Linq;
using System.Xml.Linq;
using Google.GData.Extensions;
using GoogleConnect.Contacts.Data;
using Xunit;
using ApiContact = Google.Contacts.Contact;

namespace GoogleConnect.Tests
{
    public class ContactsTests
    {
        /// <summary>
        /// The rel value of a work entry. FillUpdate gives it to an email it adds as the new
        /// primary.
        /// </summary>
        private const string Work = "http://schemas.google.com/g/2005#work";

        /// <summary>
        /// xUnit builds a fresh instance for each test, so each test signs in on a new connector.
        /// </summary>
        private readonly GoogleConnector _connector = Connector.SignedIn();

        /// <summary>
        /// Creates a group with the given title and returns its id, which later requests pass as
        /// the group's id.
        /// </summary>
        private string CreateGroup(string title)
        {
            return (string)_connector.Call("Contacts.CreateGroup", "<request><group><title>" + title + "</title></group></request>").Element("id");
        }

        private XElement CreateContact(string group, string name)
        {
            return _connector.Call("Contacts.CreateContact", "<request><group><id>" + group + "</id></group><contact><name><fullname>" + name + "</fullname></name>"
                + "<email><address>" + name + "@example.com</address></email><phone><number>555-0100</number></phone>"
                + "<address><street>1 Main St</street><city>Springfield</city></address><birthday>1980-05-01</birthday><futureid>F-" + name + "</futureid></contact></request>");
        }

        /// <summary>
        /// Lists the members of group. options goes inside the request, for example
        /// numbertoretrieve to limit the page.
        /// </summary>
        private XElement Contacts(string group, string options = "")
        {
            return _connector.Call("Contacts.GetContacts", "<request><group><id>" + group + "</id></group>" + options + "</request>");
        }

        [Fact]
        public void CreateGroup_then_GetGroups_lists_it_beside_the_system_group()
        {
            string id = CreateGroup("group-create");

            var groups = _connector.Call("Contacts.GetGroups", "").Elements("group").ToArray();

            // Group ids come back as feed URLs under the default user's groups.
            Assert.StartsWith("http://www.google.com/m8/feeds/groups/default/base/", id);
            Assert.Equal("group-create", (string)groups.Single(g => (string)g.Element("id") == id).Element("title"));
            // The account's built-in group is listed next to the created ones and carries a
            // systemgroup element.
            Assert.Contains(groups, g => (string)g.Element("systemgroup") == "Contacts");
        }

        [Fact]
        public void CreateContact_then_GetContacts_returns_the_group_members_with_their_values()
        {
            string group = CreateGroup("contact-create");
            var created = CreateContact(group, "ann");
            CreateContact(group, "bob");

            var contacts = Contacts(group).Elements("contact").ToArray();
            var page = Contacts(group, "<numbertoretrieve>1</numbertoretrieve>");

            // Members come back in creation order, the first contact created before the second.
            Assert.Equal(new[] { "ann", "bob" }, contacts.Select(c => (string)c.Element("name").Element("fullname")));
            var ann = contacts[0];
            Assert.Equal((string)created.Element("id"), (string)ann.Element("id"));
            // Besides its id, each contact carries a self link, which the update and delete
            // requests use to address it.
            Assert.StartsWith("https://www.google.com/m8/feeds/contacts/default/full/", (string)ann.Element("self"));
            Assert.Equal("ann@example.com", (string)ann.Element("email").Element("address"));
            Assert.Equal("555-0100", (string)ann.Element("phone").Element("number"));
            Assert.Equal("Springfield", (string)ann.Element("address").Element("city"));
            Assert.Equal("1980-05-01", (string)ann.Element("birthday"));
            Assert.Equal("F-ann", (string)ann.Element("futureid"));
            Assert.Single(page.Elements("contact"));
            // Limited to one contact, the page still reports totalresults 2, the count of the
            // whole group.
            Assert.Equal("2", (string)page.Element("totalresults"));
        }

        [Fact]
        public void UpdateContact_replaces_the_primary_phone_and_the_name_and_keeps_the_email()
        {
            string group = CreateGroup("contact-update");
            string self = (string)CreateContact(group, "cy").Element("self");

            // The update names only the self link, a new full name and a phone marked primary.
            _connector.Call("Contacts.UpdateContact", "<request><contact><self>" + self + "</self><name><fullname>cyd</fullname></name>"
                + "<phone><number>555-0199</number><primary>true</primary></phone></contact></request>");

            var contact = Contacts(group).Element("contact");
            Assert.Equal("cyd", (string)contact.Element("name").Element("fullname"));
            // The given primary phone is the one listed. The email and birthday, absent from the
            // update, keep their created values.
            Assert.Equal("555-0199", (string)contact.Element("phone").Element("number"));
            Assert.Equal("cy@example.com", (string)contact.Element("email").Element("address"));
            Assert.Equal("1980-05-01", (string)contact.Element("birthday"));
        }

        [Fact]
        public void UpdateContact_makes_a_stored_entry_the_only_primary_and_keeps_the_old_primary()
        {
            // The stored contact has a primary first email, a primary first phone and a primary
            // second address.
            var contact = new ApiContact
            {
                Emails = { new EMail { Address = "a@example.com", Primary = true }, new EMail { Address = "b@example.com" } },
                Phonenumbers = { new PhoneNumber { Value = "555-0001", Primary = true }, new PhoneNumber { Value = "555-0002" } },
                PostalAddresses = { new StructuredPostalAddress { City = "Oldtown" }, new StructuredPostalAddress { City = "Newtown", Primary = true } }
            };

            // Each mapped value equals a stored entry that is not primary.
            new ContactMapping
            {
                Email = new EmailAddressMapping { Address = "b@example.com", Primary = true },
                Phone = new PhoneMapping { Number = "555-0002", Primary = true },
                Address = new AddressMapping { City = "Oldtown", Primary = true }
            }.FillUpdate(ref contact);

            // Matching entries are not added again. The matched entry becomes the only primary,
            // and the former primary stays in the list, only unflagged.
            Assert.Equal(new[] { "a@example.com False", "b@example.com True" }, contact.Emails.Select(e => e.Address + " " + e.Primary));
            Assert.Equal(new[] { "555-0001 False", "555-0002 True" }, contact.Phonenumbers.Select(p => p.Value + " " + p.Primary));
            Assert.Equal(new[] { "Oldtown True", "Newtown False" }, contact.PostalAddresses.Select(a => a.City + " " + a.Primary));
        }

        [Fact]
        public void DeleteContact_marks_the_contact_deleted_and_an_unknown_self_fails()
        {
            string group = CreateGroup("contact-delete");
            string self = (string)CreateContact(group, "dee").Element("self");
            CreateContact(group, "eve");

            // A delete answers with no XML, only the token suffix.
            string reply = _connector.InvokeGoogle("Contacts.DeleteContact", "<request><contact><self>" + self + "</self></contact></request>");

            Assert.StartsWith("RefreshToken=r1;TokenInfo=", reply);
            // The deleted contact drops out of the group listing while the other member remains.
            Assert.Equal(new[] { "eve" }, Contacts(group).Elements("contact").Select(c => (string)c.Element("name").Element("fullname")));
            // With showdeleted and no group, the whole account is listed, at most 1000 per page,
            // and the deleted contact shows deleted true.
            var all = _connector.Call("Contacts.GetContacts", "<request><showdeleted>true</showdeleted><numbertoretrieve>1000</numbertoretrieve></request>");
            Assert.Equal("true", (string)all.Elements("contact").Single(c => (string)c.Element("self") == self).Element("deleted"));
            // A self link with extra digits appended matches no contact, so the update answers an
            // error element.
            var error = XElement.Parse(_connector.InvokeGoogle("Contacts.UpdateContact", "<request><contact><self>" + self + "0000</self></contact></request>"));
            Assert.Equal("error", error.Name.LocalName);
        }

        [Fact]
        public void Map_picks_the_primary_then_the_work_email_and_FillUpdate_adds_a_missing_primary()
        {
            // Neither email is primary here, so Map picks the one with the work rel over the one
            // without.
            var contact = new ApiContact();
            contact.Emails.Add(new EMail { Address = "home@example.com" });
            contact.Emails.Add(new EMail { Address = "work@example.com", Rel = Work });
            Assert.Equal("work@example.com", ContactMapping.Map(contact).Email.Address);

            // Once an email is primary, it wins over the work one.
            contact.Emails.Add(new EMail { Address = "main@example.com", Primary = true });
            Assert.Equal("main@example.com", ContactMapping.Map(contact).Email.Address);
            // A lone email with no rel and no primary flag is still picked.
            Assert.Equal("home@example.com", ContactMapping.Map(new ApiContact { Emails = { new EMail { Address = "home@example.com" } } }).Email.Address);

            var plain = new ApiContact { Emails = { new EMail { Address = "old@example.com" } } };
            // The mapped address is not among the stored emails. FillUpdate appends it after the
            // old one and makes it primary with the work rel.
            new ContactMapping { Email = new EmailAddressMapping { Address = "new@example.com" } }.FillUpdate(ref plain);
            Assert.Equal(new[] { "old@example.com", "new@example.com" }, plain.Emails.Select(e => e.Address));
            Assert.True(plain.PrimaryEmail.Address == "new@example.com" && plain.PrimaryEmail.Rel == Work);
        }
    }
}

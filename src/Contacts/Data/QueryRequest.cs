/*
 * Holds a request read from XML and copies only the values it actually carries onto Google
 * Contacts queries, groups and contacts. A null nullable or a blank string leaves the target's
 * existing value untouched. Group and contact edits are delegated to GroupMapping and
 * ContactMapping. Group membership is then added from Group.Id. All targets are passed by ref and
 * changed in place.
 */
using Google.Contacts;
using Google.GData.Client;
using Google.GData.Contacts;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace GoogleConnect.Contacts.Data
{
    [XmlRoot("request")]
    public class QueryRequest
    {

        [XmlElement("numbertoretrieve")]
        public Int32? NumberToRetrieve { get; set; }


        [XmlElement("startindex")]
        public Int32? StartIndex { get; set; }


        [XmlElement("startdate")]
        public string StartDate { get; set; }


        [XmlElement("showdeleted")]
        public Boolean? ShowDeleted { get; set; }


        [XmlElement("orderby")]
        public string OrderBy { get; set; }


        [XmlElement("sortorder")]
        public string SortOrder { get; set; }


        [XmlElement("group")]
        public GroupMapping Group { get; set; }


        [XmlElement("contact")]
        public ContactMapping Contact { get; set; }


        /// <summary>
        /// For example, a request with numbertoretrieve 50 and no other elements sets only
        /// NumberToRetrieve and leaves the query's other defaults as they are.
        /// </summary>
        public void Fill(ref ContactsQuery query)
        {
            if (NumberToRetrieve != null)
            {
                query.NumberToRetrieve = (Int32)NumberToRetrieve;
            }
            if (StartIndex != null)
            {
                query.StartIndex = (Int32)StartIndex;
            }
            if (!string.IsNullOrWhiteSpace(StartDate))
            {
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot parse, so a bad startdate fails the whole Fill.
                query.StartDate = DateTime.Parse(StartDate);
            }
            if (ShowDeleted != null)
            {
                query.ShowDeleted = (Boolean)ShowDeleted;
            }
            if (!string.IsNullOrWhiteSpace(OrderBy))
            {
                query.OrderBy = OrderBy;
            }
            if (!string.IsNullOrWhiteSpace(SortOrder))
            {
                query.SortOrder = SortOrder;
            }

            if (Group != null && !string.IsNullOrWhiteSpace(Group.Id))
            {
                query.Group = Group.Id;
            }
        }

        /// <summary>
        /// Only the start date applies to a groups query. Paging, ordering and deletion flags are
        /// ignored here.
        /// </summary>
        public void Fill(ref GroupsQuery query)
        {
            if (!string.IsNullOrWhiteSpace(StartDate))
            {
                query.StartDate = DateTime.Parse(StartDate);
            }
        }

        /// <summary>
        /// Without a group element the group is left unchanged.
        /// </summary>
        public void Fill(ref Group group)
        {
            if (Group != null)
            {
                Group.Fill(ref group);
            }
        }

        /// <summary>
        /// Without a contact element, nothing is changed, not even the group membership.
        /// </summary>
        public void FillNew(ref Contact contact)
        {
            if (Contact != null)
            {
                Contact.FillNew(ref contact);
                // The group Id is used directly as the membership HRef; a group element without
                // an Id adds no membership.
                if (Group != null && !string.IsNullOrWhiteSpace(Group.Id))
                    contact.GroupMembership.Add(new GroupMembership() { HRef = Group.Id });
            }
        }

        /// <summary>
        /// Unlike FillNew, this checks the existing memberships, so repeating an update does not
        /// add duplicate memberships.
        /// </summary>
        public void FillUpdate(ref Contact contact)
        {
            if (Contact != null)
            {
                Contact.FillUpdate(ref contact);
                // A membership is added only when the contact is not already in that group.
                if (Group != null && !string.IsNullOrWhiteSpace(Group.Id) && !contact.GroupMembership.Any(m => m.HRef == Group.Id))
                    contact.GroupMembership.Add(new GroupMembership() { HRef = Group.Id });
            }
        }



    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace CalraRen.Chat.Model
{
    /// <summary>
    /// Stored as its number: 0 and 2 are written by the invitation and schema-update steps.
    /// </summary>
    public enum ContactStatus
    {
        Invited = 0,
        Pending = 1,
        Accepted = 2,
        Registered = 3
    }

    public abstract class BaseContact
    {
        public string Id { get; set; }
        public string FullName { get; set; }
    }

    public class ChatContact : BaseContact
    {
        public string Email { get; set; }
        public string CountryCode { get; set; }
        public string Phone { get; set; }
        public string OrganizationName { get; set; }
        public string ProfileName { get; set; }
        public string PublicKey { get; set; }
        public string PictureUri { get; set; }
        public ContactStatus Status { get; set; }
        public DateTime StatusTimeStamp { get; set; }
        public int UserId { get; set; }
        public bool IsEnterpriseContact { get; set; }
    }

    public class ChatContacts
    {
        public ChatContacts(IEnumerable<ChatContact> contacts)
        {
            AllContacts = contacts.ToArray();
        }

        public IEnumerable<ChatContact> AllContacts { get; }
    }

    /// <summary>
    /// A change to the named fields of a stored entity; fields not in the update stay as they are.
    /// </summary>
    public class EntityUpdate
    {
        private readonly IDictionary<string, string> fields;

        public EntityUpdate(string entityId, IDictionary<string, string> fields)
        {
            EntityId = entityId;
            this.fields = fields;
        }

        public string EntityId { get; }

        public void UpdateField(string name, Action<string> update)
        {
            if (fields.TryGetValue(name, out var value))
            {
                update(value);
            }
        }
    }

    public class InviteStatusUpdate
    {
        public string ContactId { get; set; }
        public bool HasInvite { get; set; }
        public DateTime Timestamp { get; set; }
    }
}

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
        public virtual string FullName { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// The name shown for the contact: the full name, else the id.
        /// </summary>
        public virtual string DisplayName => string.IsNullOrWhiteSpace(FullName) ? Id : FullName;

        /// <summary>
        /// The first letters of the first and last words of the display name, upper case.
        /// </summary>
        public virtual string Initials
        {
            get
            {
                var words = (DisplayName ?? "").Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    return "";
                }
                var first = words[0].Substring(0, 1);
                var last = words.Length > 1 ? words[words.Length - 1].Substring(0, 1) : "";
                return (first + last).ToUpperInvariant();
            }
        }
    }

    /// <summary>
    /// A contact that stands in for someone not known here, with fixed initials and name.
    /// </summary>
    public class PseudoContact : BaseContact
    {
        private readonly string initials;

        public PseudoContact(string initials, string name)
        {
            this.initials = initials;
            FullName = name;
        }

        public override string Initials => initials;
    }

    /// <summary>
    /// A contact from the device's address book.
    /// </summary>
    public class NativeContact : BaseContact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; private set; }

        /// <summary>
        /// The number as the address book wrote it.
        /// </summary>
        public string FormattedPhone { get; private set; }

        public override string FullName
        {
            get => string.Join(" ", new[] {FirstName, LastName}.Where(x => !string.IsNullOrEmpty(x)));
            set
            {
                var words = (value ?? "").Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                FirstName = words.FirstOrDefault() ?? "";
                LastName = words.Length > 1 ? words.Last() : "";
            }
        }

        public override string DisplayName =>
            !string.IsNullOrWhiteSpace(FullName) ? FullName : !string.IsNullOrEmpty(Email) ? Email : FormattedPhone;

        /// <summary>
        /// Keeps the number as written and, as Phone, only its digits (with a leading + when it has
        /// one).
        /// </summary>
        public void SetPhone(string phone)
        {
            FormattedPhone = phone;
            if (string.IsNullOrEmpty(phone))
            {
                Phone = phone;
                return;
            }
            var digits = new string(phone.Where(char.IsDigit).ToArray());
            Phone = phone.TrimStart().StartsWith("+") ? "+" + digits : digits;
        }
    }

    public class ChatContact : BaseContact
    {
        public string CountryCode { get; set; }
        public string Phone { get; set; }
        public string OrganizationName { get; set; }
        public string ProfileName { get; set; }
        public string PublicKey { get; set; }
        public string PictureUri { get; set; }
        /// <summary>
        /// The status the contact saved in their account (ContactStatusString is the invitation's state).
        /// </summary>
        public string StatusMessage { get; set; }
        public ContactStatus Status { get; set; }
        public DateTime StatusTimeStamp { get; set; }
        public int UserId { get; set; }
        public bool IsEnterpriseContact { get; set; }
        public bool IsOnline { get; set; }

        public override string DisplayName =>
            !string.IsNullOrWhiteSpace(ProfileName) ? ProfileName :
            !string.IsNullOrWhiteSpace(FullName) ? FullName :
            !string.IsNullOrEmpty(Email) ? Email : Phone;

        /// <summary>
        /// The contact's state in words, for the contact lists.
        /// </summary>
        public string ContactStatusString
        {
            get
            {
                switch (Status)
                {
                    case ContactStatus.Invited:
                        return "ContactStatusInvited".Tr("Invited");
                    case ContactStatus.Pending:
                        return "ContactStatusPending".Tr("Pending");
                    case ContactStatus.Accepted:
                        return "ContactStatusAccepted".Tr("Accepted");
                    default:
                        return "ContactStatusRegistered".Tr("Registered");
                }
            }
        }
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

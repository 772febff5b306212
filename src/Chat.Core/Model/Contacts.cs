using System.Collections.Generic;

namespace Chat.Core.Model
{
    public class Contact
    {
        public string Name { get; set; }
        public int UserId { get; set; }
        public string AvatarUrl { get; set; }

        /// <summary>False for a person of the address book who has no account yet.</summary>
        public bool IsRegisteredUser { get; set; }

        public List<string> Emails { get; set; }
        public List<string> Phones { get; set; }
    }

    /// <summary>A row of the organisation's directory.</summary>
    public abstract class DirectoryEntry
    {
        public string Name { get; set; }

        public virtual bool IsGroup() => false;
        public virtual bool IsContact() => false;
    }

    public class DirectoryGroup : DirectoryEntry
    {
        public string group_id { get; set; }

        public override bool IsGroup() => true;
    }

    public class DirectoryContact : DirectoryEntry
    {
        public string eb_contact_id { get; set; }

        /// <summary>The contact's user id, for a registered user.</summary>
        public int SmId { get; set; }

        public bool IsRegisteredUser { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }

        /// <summary>Picked to start a chat with.</summary>
        public bool IsSelected { get; set; }

        public override bool IsContact() => true;
    }

    /// <summary>The row shown while the next page loads.</summary>
    public class DirectoryLoading : DirectoryEntry
    {
    }

    /// <summary>The row after the last page.</summary>
    public class DirectoryEndOfData : DirectoryEntry
    {
    }

    /// <summary>Where a directory search goes: into a group, with the list's extra info and the search text.</summary>
    public class DirectoryNavigationData
    {
        public DirectoryNavigationData(string groupId, string extraInfo, string searchText)
        {
            GroupId = groupId;
            ExtraInfo = extraInfo;
            SearchText = searchText;
        }

        public string GroupId { get; }
        public string ExtraInfo { get; }
        public string SearchText { get; }
    }
}

/*
 * Defines a contact table row plus a JSON-mapped record with one-letter property keys.
 */
using SQLite;
using System;
using CalraRen.Chat.Model;
using Newtonsoft.Json;

namespace CalraRen.Chat.Storage
{
    /// <summary>
    /// Each property is serialized under a single-letter JSON key, so renaming a property keeps the
    /// JSON format, but changing a key letter does not.
    /// </summary>
    public class DraneNexContactEnc
    {
        [JsonProperty(PropertyName = "E")]
        public string Email { get; set; }
        [JsonProperty(PropertyName = "C")]
        public string CountryCode { get; set; }
        [JsonProperty(PropertyName = "P")]
        public string Phone { get; set; }
        [JsonProperty(PropertyName = "O")]
        public string OrganizationName { get; set; }
        [JsonProperty(PropertyName = "N")]
        public string FullName { get; set; }
        [JsonProperty(PropertyName = "U")]
        public string PictureUri { get; set; }
        [JsonProperty(PropertyName = "G")]
        public string ProfileName { get; set; }
        [JsonProperty(PropertyName = "S")]
        public string StatusMessage { get; set; }
    }

    /// <summary>
    /// A contact row keyed by Id. EmailHash, PubKeyHash and NeedsPublicKey are indexed so that
    /// queries filtering on them avoid full table scans.
    /// </summary>
    public class DraneNexContact
    {
		[PrimaryKey]
		public string Id {get; set; }
        [Indexed]
        public string EmailHash { get; set; }
        [Indexed]
        public string PubKeyHash { get; set; }
        [Indexed]
        public bool NeedsPublicKey { get; set; }
        public ContactStatus Status { get; set; }
        public DateTime StatusTimeStamp { get; set; }
        public string PublicKey { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Kept as one opaque string column; its contents are not interpreted here.
        /// </summary>
        public string Encrypted { get; set; }
        public bool IsEnterpriseContact { get; set; }
    }
}
